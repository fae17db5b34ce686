/*
 * Ignores the type id: settings always open the destination list dialog, and runs open the detail
 * dialog in runner mode.
 */
namespace Mivolix.Action
{
    using System;

    public class SettingUIFactory : IActionSettingUIFactory
    {
        public IActionSettingUI Create(Guid typeId)
        {
            return new FtpActionSettingForm();
        }

        public IActionRunnerUI CreateRunnerUI(Guid typeId)
        {
            return new FtpDetailSettingForm { ShowAsRunner = true };
        }
    }
}
