/*
 * Runs one background thread that about once a second passes the current local time to OnPeriod on
 * every registered ReportTask, and every 600th pass asks the server's service interface to check
 * for system errors. Tasks are added and removed under a lock on the task list. The thread holds
 * that same lock while it calls OnPeriod, so a registration waits until the current pass ends.
 * Start creates the thread only when none exists. Stop raises the cancel flag, waits for the
 * thread to end and, once it has ended, drops the thread reference, so a later Start creates a
 * fresh thread.
 */
namespace DCPServerService
{
    using System;
    using System.Collections.Generic;

    using System.Threading;
    using DcpServer;

    class DcpsEventScheduler : IDisposable
    {
        /// <summary>
        /// Volatile so that the worker thread sees the flag as soon as Stop or Start sets it from
        /// another thread.
        /// </summary>
        volatile bool cancelRequested = false;
        Thread taskThread = null;
        List<ReportTask> reportTasks = new List<ReportTask>();

        public DcpsEventScheduler()
        {
        } 

        public bool CancelRequested
        {
          get {return this.cancelRequested;}
          set {this.cancelRequested = value;}
        }
        public void AddReporter(ReportTask task)
        {
            lock(reportTasks)
            {
                this.reportTasks.Add(task);
            }
        }

        public void RemoveReporter(ReportTask task)
        {
            lock(reportTasks)
            {
                // Matching is by Id, not by reference, and the loop ends at the first match, so at
                // most one entry is removed per call.
                for (int i = 0; i < reportTasks.Count; i++)
                {
                    if (reportTasks[i].Id == task.Id)
                    {
                        reportTasks.RemoveAt(i);
                        break;
                    }
                }
            }
        }
        public void Start()
        {
            try
            {
                CancelRequested = false;
                // A second Start while the thread still exists only clears the cancel flag and
                // does not add another thread.
                if (taskThread == null)
                {
                    taskThread = new Thread(new ThreadStart(DoTask));
                    // A background thread does not keep the service process alive once the main
                    // thread ends.
                    taskThread.IsBackground = true;
                    taskThread.Start();
                }
            }
            catch
            {
            }
        }

        public void Stop()
        {
            try
            {
                CancelRequested = true;
                int timerCount = 0;
                // Checks every 100 ms and stops waiting after about 301 checks, which is roughly
                // 30 seconds, whether or not the thread has ended.
                while(taskThread.IsAlive)
                {
                    Thread.Sleep(100);
                    if (timerCount > 300)//30초가 지나면 강제로 중지 시킴.
                    {
                        break;
                    }
                    CancelRequested = true;//한번더 설정함.
                    timerCount++;
                }
                if (taskThread != null && !taskThread.IsAlive)
                {
                    // Clearing the reference lets the next Start create a new thread.
                    taskThread = null;
                }
            }
            catch
            {

            }

        }
        void CheckSystemErrors()
        {
            try
            {
                IDCPSServiceInterface serviceInterface = DcpServer.DCPSServiceInterface.GetServiceInterface();
                if (serviceInterface != null)
                {
                    serviceInterface.CheckSystemErrors();
                }
            }
            catch
            {

            }
        }
        protected void DoTask()
        {
            // The whole loop is inside one try. An exception from one OnPeriod call is caught so
            // the loop goes on with the other tasks and later passes.
            try
            {
                int checkErrorsLoopTime = 0;
                while (!CancelRequested)
                {
                    lock (reportTasks)
                    {
                        var now = DateTime.Now;
                        foreach (var t in this.reportTasks)
                        {
                            // Each pass gives every task the same time stamp, with the widest
                            // possible window.
                            try
                            {
                                t.OnPeriod(now, TimeSpan.MaxValue);
                            }
                            catch
                            {
                            }
                        }
                    }
                    Thread.Sleep(1000);

                    checkErrorsLoopTime++;

                    // The counter goes up once per pass of about one second. At pass 600 the
                    // remainder is 0, so the check runs about every ten minutes plus the time the
                    // OnPeriod calls take.
                    int checkErrorsLoopTimeOver600 = checkErrorsLoopTime % 600;

                    if (checkErrorsLoopTimeOver600 == 0)//10분마다 오류 유무를 체크
                    {
                        CheckSystemErrors();
                    }
                }
            }
            catch
            {

            }

        }

        public void Dispose()
        {
            Stop();
        }
    }
}
