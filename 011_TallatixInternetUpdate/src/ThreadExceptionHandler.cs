using System;
using System.Threading;
using Tallatix.InternetUpdate.BL.ErrorHandling;
using NLog;

namespace Tallatix.InternetUpdate
{
	/// <summary>
	/// Behandelt Ausnahmen, die niemand gefangen hat: im UI-Thread (Application.ThreadException) und
	/// in allen übrigen Threads (AppDomain.UnhandledException).
	/// </summary>
	internal static class ThreadExceptionHandler
	{
		private static Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Ausnahme im UI-Thread: wird protokolliert und angezeigt, das Programm läuft weiter.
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
		/// Ausnahme in einem anderen Thread: das Programm endet danach, deshalb nur protokollieren.
		/// </summary>
		internal static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			_logger.Fatal(e.ExceptionObject as Exception, "Unbehandelte Ausnahme" + (e.IsTerminating ? " (Programmende)" : ""));
			LogManager.Flush();
		}
	}
}
