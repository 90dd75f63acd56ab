/*
 * Holds a received mail's sender, recipients, subject, plain body and attachments and converts it
 * to and from the shared IMailMessage form. Instances get their values only through
 * FromNewMailMessage, since every setter is private; ToMailMessage maps them back and can append a
 * default Bcc. It carries no reply address, HTML body or linked resources.
 */
using System;
using System.Linq;
using Lannetra.Components.Mail.Generic;
using Lannetra.Components.Mail.Interfaces;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using IMailAddress = Lannetra.Components.Mail.Interfaces.IMailAddress;
using IMailAttachment = Lannetra.Components.Mail.Interfaces.IMailAttachment;

namespace Lannetra.Components.Mail
{
	/// <summary>
	/// A class representing a received e-mail, which provides access to the e-mail's known properties and attachments.
	/// </summary>
	[Obsolete("the old mail component is deprecated and will be removed in the future. See '$/Components/Mail/Dev/README_Umstieg.md' for instructions to switch to new mail component")]
	public class MailItem : IMailItem
	{
		public IMailAddress From { get; private set; }
		public IMailAddress[] To { get; private set; }
		public IMailAddress[] Cc { get; private set; }
		public IMailAddress[] Bcc { get; private set; }
		public string Subject { get; private set; }
		public string Message { get; private set; }
		public IMailAttachment[] Attachments { get; private set; }

		/// <summary>
		/// Set once when the instance is constructed; FromNewMailMessage copies no date, so this is
		/// the time the item was built.
		/// </summary>
		public DateTime Date { get; } = DateTime.Now;

		/// <summary>
		/// The default Bcc is added to the new message only; this item's own Bcc stays as it is, so
		/// each call adds the address once.
		/// </summary>
		public IMailMessage ToMailMessage(string defaultBcc)
		{
			var bcc = Bcc;
			if (!string.IsNullOrEmpty(defaultBcc))
			{
				var bccList = Bcc.ToList();
				bccList.Add(new GenericMailAddress(defaultBcc));
				bcc = bccList.ToArray();
			}

			// Addresses that aren't GenericMailAddress and attachments that aren't MailAttachment
			// become null elements; From becomes null the same way.
			return new MailMessage
			{
				From = (From as GenericMailAddress)?.ToNewMailAddress(),
				To = To.Select(x => (x as GenericMailAddress)?.ToNewMailAddress()).ToArray(),
				Cc = Cc.Select(x => (x as GenericMailAddress)?.ToNewMailAddress()).ToArray(),
				Bcc = bcc.Select(x => (x as GenericMailAddress)?.ToNewMailAddress()).ToArray(),
				Subject = Subject,
				Message = Message,
				Attachments = Attachments.Select(x => (x as MailAttachment)?.ToNewMailAttachment()).ToArray()
			};
		}

		/// <summary>
		/// Each attachment is built directly from its FilePath, without the ';' splitting
		/// MailToSend applies; a null array in the message throws during Select.
		/// </summary>
		public static IMailItem FromNewMailMessage(IMailMessage message)
		{
			return new MailItem
			{
				From = GenericMailAddress.FromNewMailAddress(message.From),
				To = message.To.Select(GenericMailAddress.FromNewMailAddress).ToArray(),
				Cc = message.Cc.Select(GenericMailAddress.FromNewMailAddress).ToArray(),
				Bcc = message.Bcc.Select(GenericMailAddress.FromNewMailAddress).ToArray(),
				Subject = message.Subject,
				Message = message.Message,
				Attachments = message.Attachments.Select(x => new MailAttachment(x.FilePath)).ToArray()
			};
		}
	}
}
