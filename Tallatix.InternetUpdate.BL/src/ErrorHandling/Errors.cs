/*
 * Defines application exception types and static Error helpers that report problems to the user.
 * The helpers use message boxes titled with AppConfigValues.Instance.Lisa, or the ErrorMessage
 * dialog for coded errors, and log through NLog. IsCriticalException also sorts exceptions into
 * critical ones and ignorable ones, which it logs.
 */
using System;
using System.Windows.Forms;
using Tallatix.InternetUpdate.BL.Configuration;
using NLog;

namespace Tallatix.InternetUpdate.BL.ErrorHandling
{
	public class LdcCorruptedException : ApplicationException
	{
		public LdcCorruptedException(string error)
			: base(error)
		{
		}
	}

	public class LisaException : ApplicationException
	{
		public LisaException(string error, Exception ex)
			: base(error, ex)
		{
		}
	}

	internal class ServerOverloadedException : System.ApplicationException
	{
		internal ServerOverloadedException(string message)
			: base(message)
		{ }
	}

	public class Error
	{
		public static void ShowErrorMessage(ErrorCode code, string strUserMessage, string strDetails)
		{
			ShowErrorMessage(null, code, strUserMessage, strDetails);
		}

		/// <summary>
		/// The dialog is shown modally, so the using block disposes it only after the user closes
		/// it. A null parent opens the dialog without an owner.
		/// </summary>
		public static void ShowErrorMessage(
			IWin32Window parent, ErrorCode code, string strUserMessage, string strDetails)
		{
			using (var msg = new ErrorMessage { UserError = strUserMessage })
			{
				msg.SetErrorInfo(code, strDetails);

				msg.ShowError(parent);
			}
		}

		/// <summary>
		/// Zeigt eine Fehlermeldung in Form einer Dialogbox an.
		/// </summary>
		/// <param name="window">Parent-Fenster.</param>
		/// <param name="strUserMessage">Fehlergrund</param>
		public static void ShowError(IWin32Window window, string strUserMessage)
		{
			// Any exception raised while showing the box is swallowed, so reporting an error never
			// throws to the caller.
			try
			{
				MessageBox.Show(window, strUserMessage, AppConfigValues.Instance.Lisa, MessageBoxButtons.OK,
					MessageBoxIcon.Hand);
			}
			catch (Exception) { }
		}

		private static void TryLogError(string message, Exception ex)
		{
			try
			{
				LogManager.GetCurrentClassLogger().Error("Fehlertyp:" + ex.GetType().Name + ":" + message + "\r\n" + ex.StackTrace);
			}
			catch { }
		}

		private static void TryLogIgnoreableExceptionAsInfo(Exception ex)
		{
			try
			{
				LogManager.GetCurrentClassLogger().Info("Nicht kritischer Fehler vom Typ: " + ex.GetType().Name + " behandelt.\r\n" +
														"    Meldung:" + ex.Message + "\\r\\n" + ex.StackTrace);
			}
			catch { }
		}

		public static void ErrorException(string text, Exception ex)
		{
			ErrorException(text, ex, true);
		}

		public static void ErrorException(string text, Exception ex, bool showDialog)
		{
			// A trailing period gets a separating space. For example, "Download fehlgeschlagen."
			// with message "Timeout" gives "Download fehlgeschlagen. Timeout". Any other text is
			// joined directly to the exception message.
			if (text.EndsWith("."))
				text += " ";
			string message = text + ex.Message;
			try
			{
				// A failure while logging is ignored so the dialog below still appears.
				TryLogError(message, ex);
			}
			catch (Exception) { }

			if (showDialog)
			{
				MessageBox.Show(message, AppConfigValues.Instance.Lisa, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		public static void InfoException(IWin32Window parent, string text, Exception ex)
		{
			// Unlike ErrorException, no space is inserted, so the text must bring its own
			// separator.
			string message = text + ex.Message;

			Error.InfoMessage(parent, message);
		}

		public static void InfoMessage(IWin32Window parent, string strUserMessage)
		{
			MessageBox.Show(
				parent, strUserMessage, AppConfigValues.Instance.Lisa, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		public static void InfoMessage(string strUserMessage)
		{
			Error.InfoMessage(null, strUserMessage);
		}

		public static void DiagnosticsMessage(IWin32Window parent, string strUserMessage)
		{
			// Nothing is shown unless ConfigManager.Instance.DiagnosticsMode is true.
			if (ConfigManager.Instance.DiagnosticsMode)
				Error.InfoMessage(parent, strUserMessage);
		}

		/// <summary>
		/// kritisch (und somit nicht ignorierbare) Ausnahmen
		/// </summary>
		public static bool IsCriticalException(Exception exception)
		{
			// The four listed types return true without being logged. Every other exception is
			// logged at Info level as handled and returns false, so each call can write a log
			// entry. A null argument also returns false, because the logging failure is caught.
			if (exception is AccessViolationException) return true;
			if (exception is StackOverflowException) return true;
			if (exception is OutOfMemoryException) return true;
			if (exception is System.Threading.ThreadAbortException) return true;
			TryLogIgnoreableExceptionAsInfo(exception);
			return false;
		}
	}
}
