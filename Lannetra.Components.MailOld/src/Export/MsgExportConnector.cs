/*
 * Implements IMailConnector without a mail server: SendMail writes the mail as a .msg file into an
 * export folder instead of sending it. The folder comes from the stored fallback path or a folder
 * dialog, as resolved by MsgExport. A mail carrying an ExportMsgAction also gets the .msg bytes
 * handed to that callback. Capability queries report reply-to support but no reverse listing,
 * display or HTML mails. Most other members throw NotImplementedException.
 */
using System;
using System.IO;
using Lannetra.Components.MailOld.Export;
using Lannetra.Components.Mail.Interfaces;


namespace Lannetra.Components.MailOld.Export
{
	/// <summary>
	/// A connector that does not actually connect to anything nor send or receive a mail.
	/// It exports the requested mail as a .msg written in a given directory
	/// </summary>
	public sealed class MsgExportConnector : IMailConnector, IDisposable
	{
		#region IMailConnector Interface

		/// <inheritdoc/>
		public bool UseMsgExportFallback
		{
			// Read from the registry on every access, so a changed setting applies to the next
			// SendMail.
			get { return MsgExportOptions.UseMsgExportFallback; }
		}

		/// <inheritdoc/>
		public bool IsReplyToSupported()
		{
			return true;
		}

		public void SendMail(IMailItem mail)
		{
			// Order matters: the fallback switch, then the folder, then the optional byte
			// callback, then the file. A disabled fallback or a missing folder cancels before
			// anything is exported.
			if (!UseMsgExportFallback)
			{
				throw new MsgExportException(MsgExportException.ExportError.Cancellation, "Export fallback is not enabled");
			}

			string outputPath = MsgExport.GetExportPath(askForExportPath: MsgExport.AskForExportPath);
			if (string.IsNullOrEmpty(outputPath))
			{
				throw new MsgExportException(MsgExportException.ExportError.Cancellation, "Export path is not given");
			}
			
			var mailToSend = mail as IMailToSend;
			if (mailToSend?.ExportMsgAction != null)
			{
				// The message is built a second time for the stream, and the callback runs before
				// the file is written, so it has already seen the bytes even if the file export
				// then fails.
				using (var stream = new MemoryStream())
				{
					MsgExport.ExportToStream(mailToSend, stream);

					// ToArray copies the whole buffer regardless of the stream position left by
					// Save.
					var msgData = stream.ToArray();
					mailToSend.ExportMsgAction(msgData);
				}
			}

			// The 24-hour HH format keeps 2:05 and 14:05 apart; with overwrite true only a mail of
			// the same millisecond replaces the earlier file.
			string filepath = Path.Combine(outputPath, DateTime.Now.ToString("yyyy.MM.dd_HH-mm-ss-fff") + ".msg");

			// Passing overwrite true means the existing-file check in Export never cancels; the
			// folder is still created when missing.
			MsgExport.Export(mail, filepath, overwrite: true);
		}
		
		public void DisplayMail(IMailItem mail)
		{
			// IsDisplayMailSupported returns false for this connector.
			throw new NotImplementedException();
		}

		public IMailItem ReadNextMailInfo()
		{
			throw new NotImplementedException();
		}

		public IMailItem ReadReverseNextMailInfo()
		{
			throw new NotImplementedException();
		}

		public IMailItem ReadMailById(string identifier)
		{
			throw new NotImplementedException();
		}

		public void ResetMailIteration()
		{
			throw new NotImplementedException();
		}

		public bool IsReverseListSupported()
		{
			return false;
		}

		public bool IsDisplayMailSupported()
		{
			return false;
		}

		public bool AreHtmlMailsSupported()
		{
			return false;
		}

		public int GetCurrentFolderMailCount()
		{
			throw new NotImplementedException();
		}

		public void DeleteMail(IMailItem mail, bool forcePermanentDelete)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Never assigned in this class, so it stays null.
		/// </summary>
		public string DefaultFrom { get; private set; }

		public string[] GetInboxFolders()
		{
			throw new NotImplementedException();
		}

		public void SwitchFolderAndResetIteration(string foldername)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Never assigned in this class, so it stays null.
		/// </summary>
		public string[] AvailableAccountNames { get; private set; }
		public void Close()
		{
			throw new NotImplementedException();
		}

		public bool AllowOwnPreviewWindow { get; set; }

		#endregion

		/// <summary>
		/// Holds no resources, so disposing does nothing.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
