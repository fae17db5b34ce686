/*
 * The destination (action) plug-in contract: a plug-in assembly holds Mivolix.Action.ActionFactory,
 * which creates IAction objects from their saved XML settings; the runner hands each saved file to
 * the action as an IFileInfo and starts it with DoAction. A plug-in with settings dialogs also
 * holds Mivolix.Action.SettingUIFactory.
 */
namespace Mivolix.Action
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public interface IAction
    {
        Guid TypeId { get; }
        Guid Id { get; set; }
        string Name { get; set; }
        event ProgressChangedEventHandler ProgressChanged;
        void AddFile(IFileInfo fileInfo);
        void SetParameter(string name, object value);
        void DoAction();
        bool Cancel();
        void Save(string fileName);
    }

    public interface IActionFactory
    {
        bool IsSupportedType(Guid typeId);
        Guid[] GetSupportedTypeId();

        /// <summary>
        /// Creates the action of the given type from its settings file; a missing file gives an action
        /// with default settings.
        /// </summary>
        IAction Create(Guid typeId, string fileName);
    }

    public interface IFileInfo
    {
        string FileName { get; }

        /// <summary>
        /// Returns a property attached to the file by the runner, such as "RelativeDir", or null.
        /// </summary>
        object GetProperty(string name);
    }

    [Serializable]
    public class ActionException : Exception
    {
        public ActionException(string message) : base(message) { }
        public ActionException(string message, Exception innerException) : base(message, innerException) { }
    }

    public interface IActionSettingUIFactory
    {
        IActionSettingUI Create(Guid typeId);
        IActionRunnerUI CreateRunnerUI(Guid typeId);
    }

    public interface IActionSettingUI
    {
        DialogResult ShowSetting(IWin32Window owner);
        IAction[] GetActions();
        void SetActions(IAction[] actions);
    }

    public interface IActionRunnerUI
    {
        IAction SelectedAction { get; set; }
        DialogResult ShowSetting(IWin32Window owner);
    }
}

namespace Mivolix.DocumentCapture.Action
{
    using Mivolix.Action;

    /// <summary>
    /// Moves one destination property between the server's string settings and an action.
    /// </summary>
    public interface ICustomPropertyConverter
    {
        object GetPropertyValue(IAction action);
        void SetPropertyValue(IAction action, object value);
    }

    /// <summary>
    /// Gives the choices of an enumerated destination property and the properties that depend on the
    /// chosen value.
    /// </summary>
    public interface IPropertyBuilder
    {
        string[] GetEnumValues();
        string[] GetSubordinatePropertyNames(string valueOfParent);
        string GetSubordinatePropertyType(string valueOfParent, string propertyName);
        string[] GetSubordinatePropertyEnumValues(string valueOfParent, string propertyName);
        ICustomPropertyConverter GetSubordinatePropertyConverter(string propertyName);
    }
}
