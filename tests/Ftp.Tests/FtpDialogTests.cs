using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Mivolix.Action;
using Mivolix.Action.Ftp;
using Xunit;

namespace Ftp.Tests
{
    /// <summary>
    /// The dialogs as the host opens them through SettingUIFactory; shown modeless, so nothing waits
    /// for a user. Needs a display (xvfb-run).
    /// </summary>
    public class FtpDialogTests : IClassFixture<FtpServer>
    {
        private readonly FtpServer server;

        public FtpDialogTests(FtpServer server)
        {
            this.server = server;
        }

        [Fact]
        public void SettingDialog_ListsTheDestinations()
        {
            IActionSettingUI ui = new SettingUIFactory().Create(FtpDestinationTests.TypeId);
            FtpActionImpl office = new FtpActionImpl { Name = "Office", DestinationUri = server.Uri };
            ui.SetActions(new IAction[] { office });
            using (Form form = (Form)ui)
            {
                form.Show();
                ListBox list = (ListBox)form.Controls["listBox_actions"];
                Assert.Equal("Office (" + server.Uri + ")", list.GetItemText(list.Items[0]));
                Assert.Same(office, ui.GetActions()[0]);
            }
        }

        [Fact]
        public void SettingDialog_RefusedEditsThatAreCancelledLeaveTheDestination()
        {
            IActionSettingUI ui = new SettingUIFactory().Create(FtpDestinationTests.TypeId);
            FtpActionImpl office = new FtpActionImpl { Name = "Office", DestinationUri = server.Uri };
            ui.SetActions(new IAction[] { office, new FtpActionImpl { Name = "Home", DestinationUri = server.Uri } });
            using (Form form = (Form)ui)
            {
                form.Show();
                ListBox list = (ListBox)form.Controls["listBox_actions"];
                list.SelectedIndex = 0;
                // A name in use, then an address without a scheme: each is refused with a message,
                // and the dialog that opens again is cancelled.
                Assert.Equal(1, Edit(form, new[] { "Home", "ftp://127.0.0.1/other/" }, null));
                Assert.Equal(1, Edit(form, new[] { "Branch", "127.0.0.1/other/" }, null));
                Assert.Equal("Office (" + server.Uri + ")", list.GetItemText(list.Items[0]));
                Assert.Equal(0, Edit(form, new[] { "Branch", "ftp://127.0.0.1/other/" }));
                Assert.Equal("Branch (ftp://127.0.0.1/other/)", list.GetItemText(list.Items[0]));
            }
        }

        /// <summary>
        /// Clicks Edit and answers each detail dialog that opens with the next name and address and
        /// OK, or with Cancel for null; message boxes are closed and counted.
        /// </summary>
        private static int Edit(Form form, params string[][] answers)
        {
            Queue<string[]> queue = new Queue<string[]>(answers);
            int messages = 0;
            ClickAnswering((Button)form.Controls["button_edit"], delegate(Form open)
            {
                FtpDetailSettingForm detail = open as FtpDetailSettingForm;
                if (open.GetType().Name == "MessageBoxForm")
                {
                    messages++;
                    open.Close();
                }
                else if (detail != null && detail.Visible && queue.Count > 0)
                {
                    string[] answer = queue.Dequeue();
                    if (answer != null)
                    {
                        detail.HostName = answer[0];
                        detail.SiteAddress = answer[1];
                    }
                    detail.DialogResult = answer != null ? DialogResult.OK : DialogResult.Cancel;
                }
            });
            return messages;
        }

        /// <summary>
        /// Clicks the button and, while the dialogs it opens wait for a user, hands every open form
        /// to answer on a timer's tick.
        /// </summary>
        private static void ClickAnswering(Button button, Action<Form> answer)
        {
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    foreach (Form open in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                    {
                        answer(open);
                    }
                };
                timer.Start();
                button.PerformClick();
            }
        }

        [Fact]
        public void DetailDialog_CheckReportsSuccessAgainstTheServer_FailureOnAClosedPort()
        {
            Assert.Equal("Information", Check(server.Uri));
            Assert.Equal("Warning", Check(new Uri("ftp://127.0.0.1:" + FtpServer.FreePort() + "/")));
        }

        /// <summary>
        /// Clicks Check in the runner dialog and returns the kind of the message box it shows, which
        /// a timer reads and closes.
        /// </summary>
        private static string Check(Uri uri)
        {
            IActionRunnerUI ui = new SettingUIFactory().CreateRunnerUI(FtpDestinationTests.TypeId);
            ui.SelectedAction = new FtpActionImpl { Name = "Office", DestinationUri = uri, UserName = "scan", Password = "secret" };
            string alert = null;
            using (Form form = (Form)ui)
            {
                form.Show();
                ClickAnswering((Button)form.Controls["button_check"], delegate(Form open)
                {
                    if (open.GetType().Name == "MessageBoxForm")
                    {
                        alert = open.GetType().GetField("alert_type", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open).ToString();
                        open.Close();
                    }
                });
            }
            return alert;
        }
    }
}
