/*
 * Maps a print action's black-and-white flag to and from the text shown for the colour option,
 * inverting it both ways so that "True" on screen means colour printing.
 */
using System;
using Mivolix.Action.Print;
using Mivolix.Action;

namespace Mivolix.DocumentCapture.Action.Print
{
    /// <summary>
    /// カラー紙関連詳細設定 のコンバータクラスです。
    /// </summary>
    public class ColorConverter : ICustomPropertyConverter
    {
        /// <summary>
        /// ビジネスロジック側の値をUIに表示する値に変換
        /// </summary>
        /// <param name="action">IAction</param>
        /// <returns>UIに表示する値</returns>
        public object GetPropertyValue(IAction action)
        {
            // The cast throws InvalidCastException when the action is not a PrintActionImpl.
            PrintActionImpl printAct = (PrintActionImpl)action;

            // Example: UseBW false gives "True", so the colour option shows as on.
            return (!printAct.UseBW).ToString();
        }

        /// <summary>
        /// UIから入力された値をビジネスロジック側の値にしてIActionにセットする
        /// </summary>
        /// <param name="action">IAction</param>
        /// <param name="propertyValue">UIに表示する値</param>
        public void SetPropertyValue(IAction action, object propertyValue)
        {
            PrintActionImpl printAct = (PrintActionImpl)action;

            if (propertyValue is string)
            {
                // Non-string values leave UseBW unchanged; Boolean.Parse accepts "True" or "False"
                // in any case and throws FormatException on other text.
                printAct.UseBW = (!Boolean.Parse((string)propertyValue));
            }
        }
    }
}
