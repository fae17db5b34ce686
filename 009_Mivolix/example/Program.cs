/*
 * Example: opens the FTP destination's settings dialogs as their host does. An ActionManager read
 * from the destination's .adi loads FtpActionUI.dll (its ExtUIModule) beside the running library
 * and creates the destination list through CreateSettingForm; Add and Edit open the detail dialog,
 * whose Check tests the connection. Saved destinations given as arguments are loaded through the
 * same manager (FtpAction.dll, its ExtActionModule) and listed; on OK each listed destination is
 * saved beside the others as <Id>.xml in the current folder and printed.
 * Run from bin/ under a display: mono FtpSettingsExample.exe [saved destination .xml ...]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DocumentCapture;
using Mivolix.Action;

namespace FtpSettingsExample
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            ActionManager manager = new ActionManager(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Applications", "Extensions", "FTP.adi"));
            List<IAction> actions = new List<IAction>();
            foreach (string file in args)
            {
                actions.Add(manager.CreateAction(file));
            }

            IActionSettingUI settingForm = manager.CreateSettingForm();
            settingForm.SetActions(actions.ToArray());
            if (settingForm.ShowSetting(null) == DialogResult.OK)
            {
                foreach (IAction action in settingForm.GetActions())
                {
                    action.Save(action.Id + ".xml");
                    Console.WriteLine(action.Id + ".xml: " + action.Name);
                }
            }
        }
    }
}
