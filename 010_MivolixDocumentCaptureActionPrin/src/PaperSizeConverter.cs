/*
 * Exposes a print action's paper name as the text shown in the UI and stores the chosen text back
 * unchanged; the choices come from the paper names PrinterInitializer lists for the selected
 * printer.
 */
using System;
using Mivolix.Action.Print;
using Mivolix.Action;

namespace Mivolix.DocumentCapture.Action.Print
{
    /// <summary>
    /// Printer のPropertyConverter
    /// 用紙サイズ設定 のコンバータクラスです。
    /// </summary>
    public class PaperSizeConverter : ICustomPropertyConverter
    {
        /// <summary>
        /// ビジネスロジック側の値をUIに表示する値に変換
        /// </summary>
        /// <param name="action">IAction</param>
        /// <returns>UIに表示する値</returns>
        public object GetPropertyValue(IAction action)
        {
            PrintActionImpl printAct = (PrintActionImpl)action;
            // PaperName must be non-null here, since ToString is called on it.
            return printAct.PaperName.ToString();
        }

        /// <summary>
        /// UIから入力された値をビジネスロジック側の値にしてIActionにセットする
        /// </summary>
        /// <param name="action">IAction</param>
        /// <param name="propertyValue">UIに表示する値</param>
        public void SetPropertyValue(IAction action, object propertyValue)
        {
            PrintActionImpl printAct = (PrintActionImpl)action;
            // Only strings are stored, and the name is not checked against the paper sizes of the
            // selected printer.
            if (propertyValue is string)
            {
                printAct.PaperName = (string)propertyValue;
            }
        }
    }
}
