/*
 * Turns an IMailItem into an Outlook .msg message object and saves it to a file or to a caller's
 * stream. Every failure during the save itself surfaces as MsgExportException. A file export runs
 * through Export: an existing-file check, creation of the target folder, building the message in
 * CreateMailForExport, then the guarded save. GetExportPath and AskForExportPath pick the target
 * folder. They prefer the path kept in MsgExportOptions and otherwise ask the user with a folder
 * dialog, shown on the main window's UI thread when there is one. The ForEach and InvokeIfRequired
 * extensions at the end serve these two paths.
 */
namespace Lannetra.Components.MailOld.Export
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Text;
	using System.Windows.Forms;
	using Lannetra.Components.Mail.Interfaces;
	using VALVAVEL.Core.Diagnostics.LoggingV4;
	using Independentsoft.Msg;
	using Message = Independentsoft.Msg.Message;

	/// <summary>
	/// Provides functionality to export <see cref="IMailItem"/>s as <c>.msg</c> files.
	/// </summary>
	internal static class MsgExport
	{
		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		#region Export

		/// <summary>
		/// Export a mail as Outlook's <c>.msg</c> file format.
		/// </summary>
		/// <param name="mail">The mail to export.</param>
		/// <param name="filepath">The filepath to the output file.</param>
		/// <param name="overwrite">Should the outputfile be overwritten if it already exists.</param>
		/// <exception cref="MsgExportException"/>
		public static void Export(IMailItem mail, string filepath, bool overwrite = false)
		{
			// Refusing early keeps an existing file untouched when overwrite is false; Save is
			// still passed the same flag below.
			if (File.Exists(filepath) && !overwrite)
			{
				string message = "Filepath " + filepath + " already exists and it should not be overwritten";
				Log.Debug(message);
				throw new MsgExportException(MsgExportException.ExportError.Cancellation, message);
			}

			// The folder must exist before Save runs; this call also rejects a bare name such as
			// "mail.msg", whose directory part is empty.
			EnsureDirectoryExists(filepath);
			// Exceptions raised while the message is being built, for example by an attachment
			// read, are not caught here; only the save step is wrapped.
			Message mailForExport = CreateMailForExport(mail);
			SafelyExportMail(filepath, overwrite, mailForExport);
		}

		/// <summary>
		/// Export a mail as Outlook's <c>.msg</c> file format in a stream.
		/// </summary>
		/// <param name="mail">The mail to export.</param>
		/// <param name="stream">The stream the mail is written to.</param>
		/// <exception cref="MsgExportException"/>
		public static void ExportToStream(IMailItem mail, Stream stream)
		{
			// No path or folder checks apply here, and the stream is neither rewound nor disposed;
			// the caller owns it.
			Message mailForExport = CreateMailForExport(mail);
			SafelyExportMailToStream(stream, mailForExport);
		}

		/// <summary>
		/// Returns the stored fallback path when one exists and asks only otherwise; a chosen path
		/// is written back so later calls skip the dialog. If the user cancels, null is returned
		/// and nothing is stored. With no stored path and a null callback, the empty or null stored
		/// value is returned as is.
		/// </summary>
		public static string GetExportPath(Func<string> askForExportPath)
		{
			string path = MsgExportOptions.MsgExportFallbackPath;
			if (string.IsNullOrEmpty(path) && askForExportPath != null)
			{
				path = askForExportPath();
				if (string.IsNullOrEmpty(path))
				{
					return null;
				}

				MsgExportOptions.MsgExportFallbackPath = path;
			}

			return path;
		}

		public static string AskForExportPath()
		{
			// With a WinForms main window, the dialog runs on that window's thread and uses it as
			// owner; otherwise it opens on the current thread without an owner.
			var mainControl = GetMainControl();
			if (mainControl != null)
			{
				return mainControl.InvokeIfRequired(AskForExportPathInternal);
			}
			else
			{
				return AskForExportPathInternal();
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Only an IMailToSend can supply a reply-to address or an HTML body; any other IMailItem
		/// always gets the plain Message text as its body.
		/// </summary>
		public static Message CreateMailForExport(IMailItem mail)
		{
			Message message;
			string replyTo = "";

			if (mail is IMailToSend mailToSend)
			{
				if (mailToSend.ReplyTo != null)
				{
					replyTo = mailToSend.ReplyTo.Address;
				}

				// In the HTML branch the plain Body is left unset and the message carries the HTML
				// and its RTF wrapping instead.
				if (mailToSend.HtmlMessage != null)
				{
					string htmlMessage = mailToSend.HtmlMessage;

					// The HTML is wrapped as RTF with the fromhtml marker so readers can rebuild
					// the HTML from the RTF body; backslashes and braces are escaped as RTF text,
					// characters outside code page 1252 are lost in this copy.
					byte[] bodyRtf =
						Encoding.GetEncoding(1252).GetBytes(@"{\rtf1\ansi\ansicpg1252\fromhtml1 \htmlrtf0 "
							+ htmlMessage.Replace(@"\", @"\\").Replace("{", @"\{").Replace("}", @"\}") + "}");

					message = new Message()
					{
						Subject = mail.Subject,
						BodyHtmlText = htmlMessage,
						BodyRtf = bodyRtf
					};
				}
				else
				{
					message = new Message()
					{
						Subject = mail.Subject,
						Body = mail.Message
					};
				}
			}
			else
			{
				message = new Message()
				{
					Subject = mail.Subject,
					Body = mail.Message
				};
			}

			// An empty or missing reply-to address leaves the message's ReplyTo untouched.
			if (!string.IsNullOrEmpty(replyTo))
			{
				message.ReplyTo = replyTo;
			}

			// Marks the export as already read and declares ANSI string streams, matching the
			// Encoding.Default setting on the next lines.
			message.MessageFlags.Add(MessageFlag.Read);
			message.StoreSupportMasks.Add(StoreSupportMask.AnsiStreams);
			message.Encoding = Encoding.Default;

			// The local ForEach skips null collections and AddRecipient skips null entries, so
			// absent To, Cc or Bcc lists add nothing. Recipients are added in To, Cc, Bcc order.
			mail.To.ForEach(mailAddress => AddRecipient(message, mailAddress, RecipientType.To));
			mail.Cc.ForEach(mailAddress => AddRecipient(message, mailAddress, RecipientType.Cc));
			mail.Bcc.ForEach(mailAddress => AddRecipient(message, mailAddress, RecipientType.Bcc));
			mail.Attachments.ForEach(attachment => AddAttachment(message, attachment));

			return message;
		}

		/// <summary>
		/// Any exception from Save is logged and rethrown as MsgExportException with the original
		/// as inner exception, so callers handle one type.
		/// </summary>
		private static void SafelyExportMail(string filepath, bool overwrite, Message mailForExport)
		{
			try
			{
				mailForExport.Save(filepath, overwrite);
			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
				throw new MsgExportException("Error while exporting the email as msg", e);
			}
		}

		private static void SafelyExportMailToStream(Stream stream, Message mailForExport)
		{
			try
			{
				mailForExport.Save(stream);
			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
				throw new MsgExportException("Error while exporting the email as msg to stream", e);
			}
		}

		private static void EnsureDirectoryExists(string filepath)
		{
			string outputDirectory = Path.GetDirectoryName(filepath);
			// GetDirectoryName gives an empty string for a bare file name and null for a root such
			// as C:\; both are treated as an invalid path.
			if (string.IsNullOrEmpty(outputDirectory))
			{
				string message = "The given filepath " + filepath + " is not valid";
				Log.Error(message);
				throw new MsgExportException(MsgExportException.ExportError.Cancellation, message);
			}

			// An existing folder needs no work.
			if (Directory.Exists(outputDirectory))
			{
				return;
			}

			try
			{
				Directory.CreateDirectory(outputDirectory);
			}
			catch (Exception e)
			{
				string message = "Cannot create directory '" + outputDirectory + "'";
				Log.Error(message + ": " + e);
				throw new MsgExportException(message, e);
			}
		}

		private static void AddRecipient(Message message, IMailAddress mailAddress, RecipientType recipientType)
		{
			if (mailAddress == null)
			{
				return;
			}

			// Only the address is read, so it also serves as the display name.
			Recipient recipient = new Recipient()
			{
				DisplayName = mailAddress.Address,
				EmailAddress = mailAddress.Address,
				RecipientType = recipientType,
			};
			message.Recipients.Add(recipient);
		}

		private static void AddAttachment(Message message, IMailAttachment attachment)
		{
			if (attachment == null)
			{
				return;
			}

			// The DisplayName is used when it is set; when it is null or empty, the FileName takes
			// its place. The content is read through ReadAttachment while the message is being
			// built.
			var attach = new Independentsoft.Msg.Attachment(
				string.IsNullOrEmpty(attachment.DisplayName) ? attachment.FileName : attachment.DisplayName,
				attachment.ReadAttachment());

			message.Attachments.Add(attach);
		}

		private static Control GetMainControl()
		{
			IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
			// MainWindowHandle is zero when the process has no main window, and FromHandle gives
			// null for a handle that is not a WinForms control.
			return mainWindowHandle == IntPtr.Zero ? null : Control.FromHandle(mainWindowHandle);
		}

		private static string AskForExportPathInternal(IWin32Window owner = null)
		{
			using (var dialog = new FolderBrowserDialog())
			{
				// A canceled dialog or a blank selected path both yield null; the owner defaults
				// to null so the method can also be called directly.
				if ((owner == null
					? dialog.ShowDialog()
					: dialog.ShowDialog(owner)) == DialogResult.OK
					&& !string.IsNullOrWhiteSpace(dialog.SelectedPath))
				{
					Log.Debug("Selected export path={0}", dialog.SelectedPath);
					return dialog.SelectedPath;
				}
			}

			return null;
		}

		#endregion

		#region Extension Methods

		/// <summary>
		/// Executes <paramref name="action"/> for each item of <paramref name="source"/>.
		/// </summary>
		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			// A null source is a no-op; the action is only invoked, and so only needs to be
			// non-null, when there are items.
			if (source == null)
			{
				return;
			}

			foreach (T item in source)
			{
				action(item);
			}
		}

		/// <summary>
		/// Executes a method on the <paramref name="control"/>'s thread
		/// when it is not executed on said thread.
		/// </summary>
		public static T2 InvokeIfRequired<T1, T2>(this T1 control, Func<T1, T2> func)
			where T1 : Control
			where T2 : class
		{
			if (control.InvokeRequired)
			{
				// Invoke blocks until the delegate has run on the control's thread, and its object
				// result is cast back with as.
				return control.Invoke(new Func<T2>(delegate { return func(control); })) as T2;
			}

			return func(control);
		}
		#endregion
	}
}
