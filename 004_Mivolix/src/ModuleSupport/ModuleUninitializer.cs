using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace ModuleSupport
{
    //It represents a module which will be terminated.
    internal class ModuleUninitializer : Stack
    {
        //It will be called when a singleton instance is terminated.
        [SecurityCritical]
        [PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            //Lock this instance until the end of termination.
            lock (@lock)
            {
                //It is necessary to ensure its return in the reverse order when a multiplexed instance is generated in AddHandler.
                IEnumerator enumerator = this.GetEnumerator();
                // Handlers run in reverse order of registration, because Stack enumerates from the
                // most recently pushed item.
                try
                {
                    while (enumerator.MoveNext())
                        //It calls the actual terminating process.
                        ((EventHandler)enumerator.Current).Invoke(source, arguments);
                }
                finally
                {
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
            }
		}

        //Lock object operating all internal instances

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock object must exist before the singleton is constructed, because AddHandler
            // locks on it.
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        private static object @lock;

        //Internal singleton instance

        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCriticalAttribute]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            // The Enter call sits inside the prepared try, so lockTaken correctly shows whether
            // Exit is needed even if the thread is aborted.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                //Lock this instance in order to operate the internal list.

                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                //Let's assume that the delegate to be stored is previously jitted to prevent lock, because it is difficult to lock during this process.
                RuntimeHelpers.PrepareDelegate(handler);
                //Saving the delegates to be terminated.
                this.Push(handler);
            }
            finally
            {
                //Unlock here after adding
                if (lockTaken) Monitor.Exit(@lock);

            }
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            //The runtime terminates the singleton instance when it is terminated by calling the object in the constructor.
            EventHandler unloadEventHandler = new EventHandler(SingletonDomainUnload);
            // The handler is registered for both events, so it can run twice when a process exits,
            // and stored handlers must tolerate a second call.
            AppDomain.CurrentDomain.DomainUnload += unloadEventHandler;
            AppDomain.CurrentDomain.ProcessExit += unloadEventHandler;
        }
    }

}
