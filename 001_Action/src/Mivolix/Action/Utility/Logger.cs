/*
 * The action's log: each line goes to the trace listeners with its level as the category.
 */
using System.Diagnostics;

namespace Mivolix.Action.Utility
{
	/// <summary>
	/// ログ出力
	/// </summary>
	internal class Logger
	{
		public enum LogLevel
		{
			Trace,
			Info,
			Warning,
			Error
		}

		static readonly Logger instance = new Logger();

		public static Logger Instance
		{
			get { return instance; }
		}

		public void WriteLog(LogLevel level, string message)
		{
			System.Diagnostics.Trace.WriteLine(message, level.ToString());
		}
	}
}
