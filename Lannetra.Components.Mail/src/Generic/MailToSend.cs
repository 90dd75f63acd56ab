/*
 * Collects an outgoing mail's sender, recipients, subject, bodies and attachments, and converts it
 * to and from the shared IMailMessage form. Lists grow through the Add methods, which split
 * semicolon-separated strings, or are replaced through the array setters; every getter hands out a
 * copy. SetFromAlternateView fills the HTML body from a System.Net.Mail view, and the two
 * conversion methods map every field across.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using Lannetra.Components.Mail.Interfaces;
using Lannetra.Components.Mail.Shared.Exceptions;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using Attachment = System.Net.Mail.Attachment;
using IMailAddress = Lannetra.Components.Mail.Interfaces.IMailAddress;
using IMailAttachment = Lannetra.Components.Mail.Interfaces.IMailAttachment;
using MailAddress = Lannetra.Components.Mail.Shared.Implementations.MailAddress;
using MailMessage = Lannetra.Components.Mail.Shared.Implementations.MailMessage;

namespace Lannetra.Components.Mail.Generic
{
	/// <summary>
	/// A class holding all information for sending an email
	/// </summary>
	[Obsolete("the old mail component is deprecated and will be removed in the future. See '$/Components/Mail/Dev/README_Umstieg.md' for instructions to switch to new mail component")]
	public class MailToSend : IMailToSend
	{
		/// <summary>
		/// Changed only through AddAttachment and DeleteAttachment; the Attachments property hands
		/// out a copied array.
		/// </summary>
		private readonly List<IMailAttachment> _attachments = new List<IMailAttachment>();

		private List<IMailAddress> _to = new List<IMailAddress>();
		private List<IMailAddress> _cc = new List<IMailAddress>();
		private List<IMailAddress> _bcc = new List<IMailAddress>();
		/// <summary>
		/// While this holds DateTime.MinValue, Date reports the current time on each read instead
		/// of a fixed value.
		/// </summary>
		private DateTime _dateSend = DateTime.MinValue;

		/// <summary>
		/// Sender address
		/// </summary>
		public IMailAddress From { get; set; }

		/// <summary>
		/// Reply address
		/// </summary>
		public IMailAddress ReplyTo { get; set; }

		/// <summary>
		/// List of recipient addresses
		/// </summary>
		public IMailAddress[] To
		{
			get => _to.ToArray();
			// ToList copies the given array, so later changes to the caller's array don't reach
			// this mail; a null array throws ArgumentNullException.
			set => _to = value.ToList();
		}

		/// <summary>
		/// List of carbon copy recipients
		/// </summary>
		public IMailAddress[] Cc
		{
			get => _cc.ToArray();
			set => _cc = value.ToList();
		}

		/// <summary>
		/// List of blind carbon copy recipients
		/// </summary>
		public IMailAddress[] Bcc
		{
			get => _bcc.ToArray();
			set => _bcc = value.ToList();
		}

		/// <summary>
		/// Email subject
		/// </summary>
		public string Subject { get; set; }

		/// <summary>
		/// Plain text message body
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// Email attachments
		/// </summary>
		public IMailAttachment[] Attachments => _attachments.ToArray();
		/// <summary>
		/// Date
		/// </summary>
		public DateTime Date => _dateSend == DateTime.MinValue ? DateTime.Now : _dateSend;

		public string HtmlMessage { get; set; }
		public LinkedResourceCollection LinkedResources { get; set; }

		/// <summary>
		/// Removes every attachment whose FileName matches exactly, by case-sensitive ordinal
		/// comparison; no match leaves the list unchanged.
		/// </summary>
		public void DeleteAttachment(string filename)
		{
			_attachments.RemoveAll(att => att.FileName.Equals(filename));
		}

		public void CheckIsValidForSend()
		{
		}

		public void AddAttachment(string filename)
		{
			// Splits on ';' and drops empty entries, so "a.pdf;;b.pdf" yields two attachments and
			// an empty string yields none; a null argument throws.
			var filenames = filename.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			_attachments.AddRange(filenames.Select(path => new MailAttachment(path)));
		}

		public void SetFromAlternateView(AlternateView alternateView)
		{
			try
			{
				// Reads the view's stream from its current position as UTF-8; disposing the reader
				// also closes the view's ContentStream.
				using (var reader = new StreamReader(alternateView.ContentStream, Encoding.UTF8))
				{
					var body = reader.ReadToEnd();
					HtmlMessage = body;
					// Both properties are set only after the whole body was read, so a failed read
					// leaves them unchanged.
					LinkedResources = alternateView.LinkedResources;
				}
			}
			catch (Exception ex)
			{
				// Any failure, including a null view, is rethrown wrapped, keeping the original as
				// inner exception.
				throw new TallatixMailException("could not set values from AlternateView", ex);
			}
		}

		public void AddTo(string mailToAddresses)
		{
			var adresses = mailToAddresses.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			_to.AddRange(adresses.Select(address => new GenericMailAddress(address)));
		}

		public void AddCc(string mailCcAddresses)
		{
			var adresses = mailCcAddresses.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			_cc.AddRange(adresses.Select(address => new GenericMailAddress(address)));
		}
		public void AddBcc(string mailBccAddresses)
		{
			var addresses = mailBccAddresses.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			_bcc.AddRange(addresses.Select(address => new GenericMailAddress(address)));
		}

		public Action<byte[]> ExportMsgAction { get; set; }


		public IMailMessage ToNewMailMessage(string defaultBcc)
		{
			// As with MailItem, the default address goes into the new message only, so this
			// instance's own Bcc stays as it is for a later conversion.
			var bcc = Bcc;
			if (!string.IsNullOrEmpty(defaultBcc))
			{
				var bccList = Bcc.ToList();
				bccList.Add(new GenericMailAddress(defaultBcc));
				bcc = bccList.ToArray();
			}

			// Only GenericMailAddress and MailAttachment instances are converted; any other
			// implementation becomes a null element, or a null From or ReplyTo.
			return new MailMessage
			{
				From = (From as GenericMailAddress)?.ToNewMailAddress(),
				ReplyTo = (ReplyTo as GenericMailAddress)?.ToNewMailAddress(),
				To = To.Select(x => (x as GenericMailAddress)?.ToNewMailAddress()).ToArray(),
				Cc = Cc.Select(x => (x as GenericMailAddress)?.ToNewMailAddress()).ToArray(),
				Bcc = bcc.Select(x => (x as GenericMailAddress)?.ToNewMailAddress()).ToArray(),
				Subject = Subject,
				Message = Message,
				HtmlMessage = HtmlMessage,
				MsgExportAction = ExportMsgAction,
				LinkedResources = LinkedResources,
				Attachments = Attachments.Select(x => (x as MailAttachment)?.ToNewMailAttachment()).ToArray()
			};
		}

		public static IMailToSend FromNewMailMessage(IMailMessage message)
		{
			var newMail = new MailToSend
			{
				From = GenericMailAddress.FromNewMailAddress(message.From),
				ReplyTo = GenericMailAddress.FromNewMailAddress(message.ReplyTo),
				To = message.To.Select(GenericMailAddress.FromNewMailAddress).ToArray(),
				Cc = message.Cc.Select(GenericMailAddress.FromNewMailAddress).ToArray(),
				Bcc = message.Bcc.Select(GenericMailAddress.FromNewMailAddress).ToArray(),
				Subject = message.Subject,
				Message = message.Message,
				HtmlMessage = message.HtmlMessage,
				ExportMsgAction = (message as IHasMsgExport)?.MsgExportAction,
				LinkedResources = (message as IHasLinkedResources)?.LinkedResources
			};

			// Attachments are re-added by path through AddAttachment, so a FilePath containing ';'
			// splits into several attachments. No date is carried over, so the result's Date
			// reports the current time.
			foreach (var attachment in message.Attachments)
				newMail.AddAttachment(attachment.FilePath);

			return newMail;
		}
	}
}
