/*
 * Passes a print action's duplex flag to the settings UI as its text form and parses the chosen
 * text back into the flag, with no inversion.
 */
using System;
using Mivolix.Action.Print;
using Mivolix.Action;

namespace Mivolix.DocumentCapture.Action.Print
{
    /// <summary>
    /// Printer のPropertyConverter
    /// 両面印刷設定 のコンバータクラスです。
    /// </summary>
    public class DuplexConverter : ICustomPropertyConverter
    {
        /// <summary>
        /// ビジネスロジック側の値をUIに表示する値に変換
        /// </summary>
        /// <param name="action">IAction</param>
        /// <returns>UIに表示する値</returns>
        public object GetPropertyValue(IAction action)
        {
            PrintActionImpl printAct = (PrintActionImpl)action;

            // bool.ToString gives "True" or "False", the same forms Boolean.Parse reads back in
            // SetPropertyValue.
            return printAct.UseDuplex.ToString();
        }

        /// <summary>
        /// UIから入力された値をビジネスロジック側の値にしてIActionにセットする
        /// </summary>
        /// <param name="action">IAction</param>
        /// <param name="propertyValue">UIに表示する値</param>
        public void SetPropertyValue(IAction action, object propertyValue)
        {
            PrintActionImpl printAct = (PrintActionImpl)action;

            // Non-string input is ignored; text that is not a boolean makes Boolean.Parse throw
            // FormatException, and UseDuplex keeps its old value.
            if (propertyValue is string)
            {
                printAct.UseDuplex = Boolean.Parse((string)propertyValue);
            }
        }
    }
}
