using System;
using System.Threading;
using Tallatix.InternetUpdate.BL.ErrorHandling;
using NLog;

namespace Tallatix.InternetUpdate
{
	/// <summary>
	/// Handles exceptions that nobody caught: on the UI thread (Application.ThreadException) and
	/// on all other threads (AppDomain.UnhandledException).
	/// </summary>
	internal static class ThreadExceptionHandler
	{
		private static Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Exception on the UI thread: it is logged and shown, and the program keeps running.
		/// </summary>
		internal static void Application_WinFormsException(object sender, ThreadExceptionEventArgs e)
		{
			_logger.Error(e.Exception, "Unbehandelte Ausnahme im UI-Thread");
			try
			{
				Error.ShowErrorMessage(ErrorCode.Unexpected, e.Exception.GetBaseException().Message,
					"\r\nAufruffolge:" + e.Exception.StackTrace);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Exception on another thread: the program ends afterwards, so it is only logged.
		/// </summary>
		internal static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			_logger.Fatal(e.ExceptionObject as Exception, "Unbehandelte Ausnahme" + (e.IsTerminating ? " (Programmende)" : ""));
			LogManager.Flush();
		}
	}
}
