using Lannetra.Components.Mail.Factory;
using Lannetra.Components.Mail.Generic;
using Lannetra.Components.Mail.Interfaces;
using Lannetra.Components.Mail.MailSender.Smapi;
using Lannetra.Components.Mail.Shared.Exceptions;
using Lannetra.Components.Mail.Shared.Helper;
using MailSenderType = Lannetra.Components.Mail.Shared.Enums.MailSenderType;
using Lannetra.Components.Mail.Helper;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Lannetra.Components.Mail.Shared.Implementations;
using Microsoft.Win32;
using OldMailFactory = Lannetra.Components.MailOld.MailFactory;
using MailConnectionTarget = Lannetra.Components.MailOld.MailConnectionTarget;

namespace Lannetra.Components.Mail;

/// <summary>
/// This is the classic mail factory that provides a connector to the mail client.
/// Use <see cref="MailFactory"/> to interact with the lx mail componentn or <see cref="Lannetra.Components.MailOld.MailFactory"/> to interact with the lx mailcom component.
/// </summary>
[Obsolete("the old mail component is deprecated and will be removed in the future. See '$/Components/Mail/Dev/README_Umstieg.md' for instructions to switch to new mail component")]
#region Register com interface and assembly

[ComVisible(true)]
[Guid( "1A6AE64F-516B-4FD3-8E3E-1C035F9AD175" )]
[ClassInterface( ClassInterfaceType.None )]
[ProgId( "Lannetra.Components.LxMailCom100.Mail.MailFactory" )]

#endregion
public class MailFactory : IMailFactory {
	/// <summary>
	/// Null means the default mail client decides the sender type at each call.
	/// </summary>
	private MailSenderType? _overrideMailSenderType;
	/// <summary>
	/// When set, every public member forwards to the older component and nothing else in this class
	/// is used.
	/// </summary>
	private Lannetra.Components.MailOld.MailFactory _oldMailFactory;

	/// <summary>
	/// This constructor can be used by the mail client selection. 
	/// </summary>
	public MailFactory() {
		// Only the presence of the value is checked, not its content, so any value under this key
		// turns the fallback on.
		if ( !MailRegistryHelper.HasValue( RegistryHive.CurrentUser, "Software\\Tallatix\\MailClient", "fallbackOldMailComponent" ) ) {
			return;
		}
		
		//if fallback is true then use old mailer
		_oldMailFactory = new Lannetra.Components.MailOld.MailFactory();
	}

	/// <summary>
	/// use this constructor to enforce the use of a specific mail client interface.
	/// </summary>
	/// <param name="target">specifies wether the target outlook api or simple mapi api to use</param>
	public MailFactory( MailConnectionTarget target ) {
		// Logging goes through the older component's logger, which may be null.
		OldMailFactory.Logger?.Log( "Trace", $"new MailFactory({target})" );
		if ( MailRegistryHelper.HasValue( RegistryHive.CurrentUser, "Software\\Tallatix\\MailClient", "fallbackOldMailComponent" ) )
		//if fallback is true then use old mailer
		{
			// With the fallback, the target is passed on unchanged and no override type is
			// recorded here.
			_oldMailFactory = new Lannetra.Components.MailOld.MailFactory( target );
			return;
		}

		switch ( target ) {
			case MailConnectionTarget.EnforceSMapi:
				this._overrideMailSenderType = MailSenderType.SimpleMapi;
				return;
			case MailConnectionTarget.EnforceOutlookApi:
				this._overrideMailSenderType = MailSenderType.OutlookSenderType;
				return;
			// Ignoring registry keys is expressed as no override, so the default client lookup is
			// used.
			case MailConnectionTarget.DefaultAppIgnoreRegKeys:
				this._overrideMailSenderType = null;
				return;
			case MailConnectionTarget.PrefereSmtp:
				this._overrideMailSenderType = MailSenderType.SmtpMailSenderType;
				return;
			default:
				this._overrideMailSenderType = null;
				return;
		}
	}

	/// <summary>
	/// Gets the current default mail client and returns an interface from it.
	/// </summary>
	/// <returns></returns>
	public IMailConnector GetDefaultConnetorAndLogin( object profile ) {
		if ( _oldMailFactory != null )
			return _oldMailFactory.GetDefaultConnetorAndLogin( profile );
		// The override wins; otherwise the default client is looked up on every call, so changes
		// to it take effect without a new factory.
		var type = _overrideMailSenderType ?? MailSenderFactory.GetDefaultMailSenderType();
		// Unknown means no usable mail client was found, and returning a connector would only fail
		// later.
		if ( type == MailSenderType.Unknown ) {
			throw new TallatixMailException( "could not find default mail client", null );
		}

		// The connector gets the BCC value current at this moment; later changes to
		// DefaultBccAddress do not reach it.
		return new MailConnector( type, this.DefaultBccAddress );
	}


	/// <summary>
	/// Returns true if Outlook is installed, otherwiese false.
	/// </summary>
	/// <returns></returns>
	public bool IsOutlookUsedAsDefault() {
		if ( _oldMailFactory != null ) {
			return _oldMailFactory.IsOutlookUsedAsDefault();
		}

		// This reports the default client and ignores any override chosen in the constructor.
		var type = MailSenderFactory.GetDefaultMailSenderType();
		return type == MailSenderType.OutlookSenderType;
	}

	/// <summary>
	/// Checks if connection to the mail is available
	/// </summary>
	/// <returns>Returns true if connection to mail is available, false otherwise</returns>
	public bool IsConnectionToMailAvailable() {
		if ( _oldMailFactory != null ) {
			return _oldMailFactory.IsConnectionToMailAvailable();
		}

		// Thunderbird counts only together with Simple MAPI, since that is how it is reached;
		// Outlook alone suffices.
		return
			MailEnvironment.IsOutlookInstalled() ||
			( MailEnvironment.IsThunderbirdInstalled() && MailEnvironment.IsSimpleMapiAvailable() );
	}

	/// <summary>
	/// This setting allows to trigger the behavior of the SendDirect method. If set to true, the dll is allowed to open a own preview window for the user if the mail client needs this. 
	/// If set to false, the DLL tries to send the mail transparently to the user. 
	/// </summary>
	public bool AllowOwnPreviewWindow {
		get => _allowOwnPreviewWindow;
		// On the fallback path the older component reads its own copy when it picks a connector.
		set { _allowOwnPreviewWindow = value; if ( _oldMailFactory != null ) _oldMailFactory.AllowOwnPreviewWindow = value; }
	}
	private bool _allowOwnPreviewWindow;

	/// <summary>
	/// The default BCC Addressevery mail to send should have
	/// </summary>
	public string DefaultBccAddress {
		get => _defaultBccAddress;
		// On the fallback path the older component adds it to the mails it generates.
		set { _defaultBccAddress = value; if ( _oldMailFactory != null ) _oldMailFactory.DefaultBccAddress = value; }
	}
	private string _defaultBccAddress;

	/// <summary>
	/// Sends the previously payloaded mail without to use the Connector.
	/// </summary>
	/// <param name="mail"></param>
	/// <param name="displayBeforeSendIfPossible"></param>
	public void SendDirect( IMailToSend mail, bool displayBeforeSendIfPossible ) {
		if ( _oldMailFactory != null ) {
			_oldMailFactory.SendDirect( mail, displayBeforeSendIfPossible );
			return;
		}

		// An SMTP override becomes OAuth SMTP for this mail alone when its From is a stored OAuth
		// account.
		var senderType = CheckIfSmtpOrOauth2(mail);

		// Passing null means no default BCC is added on this path, unlike mails sent through a
		// connector.
		var message = ( mail as MailToSend )?.ToNewMailMessage( null );
		// A new sender is created per call from the type chosen above, so each mail goes through
		// the route of its own From account.
		var connection = senderType != null
			? new MailSenderFactory().GetMailSender( senderType.Value )
			: new MailSenderFactory().GetDefaultMailSender();
		connection.SendMail( message, displayBeforeSendIfPossible );
	}
	
	private MailSenderType? CheckIfSmtpOrOauth2(IMailToSend mail)
	{
		// Only an explicit SMTP override is switched; a default client that resolves to SMTP is
		// left unchanged.
		if (_overrideMailSenderType == MailSenderType.SmtpMailSenderType)
		{
			var from = mail.From?.Address;
			// SingleOrDefault throws if more than one stored account has this address.
			if (MailAccountStorage.AccountList.SingleOrDefault(acc => acc.MailAddress.Equals(from)) is OAuthMailAccount)
			{
				// The override itself stays SMTP, so later mails from other addresses go through
				// SMTP again.
				return MailSenderType.OAuthSmtpMailSenderType;
			}
		}
		return _overrideMailSenderType;
	}
	
	/// <summary>
	/// only generates a empty mail object.
	/// </summary>
	/// <returns></returns>
	public IMailToSend GenerateEmptyMailObjectToSend() {
		if ( _oldMailFactory != null ) {
			return _oldMailFactory.GenerateEmptyMailObjectToSend();
		}

		return MailToSend.FromNewMailMessage( new MailMessageFactory().GetEmptyMailMessage() );
	}

	/// <summary>
	/// generates a mail to send with default values. the attachments are within a string with a semicolon as seperator. shouldnt be used with new applications (sinc .NET is available). use list based method instead.
	/// </summary>
	public IMailItem GenerateMailObjectToSend( string to, string cc, string bcc, string subject, string message,
		string attachments ) {
		if ( _oldMailFactory != null ) {
			return _oldMailFactory.GenerateMailObjectToSend( to, cc, bcc, subject, message, attachments );
		}

		// Address lists are split on semicolons with empty entries dropped, so "a@x;;b@x;" yields
		// two recipients and null yields none.
		return MailToSend.FromNewMailMessage( new MailMessageFactory().GetMailMessage( null,
			to == null ? new string[] { } : to.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ),
			cc == null ? new string[] { } : cc.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ),
			bcc == null ? new string[] { } : bcc.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ), subject,
			message, null, attachments?.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ) ) );
	}

	/// <summary>
	/// generates a mail to send with default values. this version allows you to set a manual from address.
	/// </summary>
	public IMailItem GenerateMailObjectToSend( string sender, string to, string cc, string bcc, string subject,
		string message, string attachments ) {
		if ( _oldMailFactory != null ) {
			return _oldMailFactory.GenerateMailObjectToSend( sender, to, cc, bcc, subject, message, attachments );
		}

		return MailToSend.FromNewMailMessage( new MailMessageFactory().GetMailMessage( sender,
			to == null ? new string[] { } : to.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ),
			cc == null ? new string[] { } : cc.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ),
			bcc == null ? new string[] { } : bcc.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ), subject,
			message, null, attachments?.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ) ) );
	}

	/// <summary>
	/// generates a mail to send with default values. 
	/// </summary>
	public IMailItem GenerateMailObjectToSend( string to, string cc, string bcc, string subject, string message,
		IMailAttachment[] attachmentsList ) {
		if ( _oldMailFactory != null ) {
			return _oldMailFactory.GenerateMailObjectToSend( to, cc, bcc, subject, message, attachmentsList );
		}

		// Only each attachment's path is passed on; its content is read again from disk by the new
		// message.
		return MailToSend.FromNewMailMessage( new MailMessageFactory().GetMailMessage( null,
			to == null ? new string[] { } : to.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ),
			cc == null ? new string[] { } : cc.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ),
			bcc == null ? new string[] { } : bcc.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ), subject,
			message, null, attachmentsList?.Select( x => x.FileName ).ToArray() ) );
	}

	/// <summary>
	/// generates a mail to send with default values. this version allows you to set a manual from address.
	/// </summary>
	public IMailItem GenerateMailObjectToSend( string sender, string to, string cc, string bcc, string subject,
		string message, IMailAttachment[] attachmentsList ) {
		if ( _oldMailFactory != null ) {
			return _oldMailFactory.GenerateMailObjectToSend( sender, to, cc, bcc, subject, message, attachmentsList );
		}

		return MailToSend.FromNewMailMessage( new MailMessageFactory().GetMailMessage( sender,
			to == null ? new string[] { } : to.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ),
			cc == null ? new string[] { } : cc.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ),
			bcc == null ? new string[] { } : bcc.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ), subject,
			message, null, attachmentsList?.Select( x => x.FileName ).ToArray() ) );
	}

	/// <summary>
	/// generates a mail to send with default values. when displayed all supporting email client would display the html mail results. a plain text message could also be set in case the client does not support HTML mails.
	/// </summary>
	public IMailItem GenerateHtmlMailObjectToSend( string to, string cc, string bcc, string subject, string htmlMessage,
		string message, IMailAttachment[] attachmentsList ) {
		if ( _oldMailFactory != null ) {
			return _oldMailFactory.GenerateHtmlMailObjectToSend( to, cc, bcc, subject, htmlMessage, message,
				attachmentsList );
		}

		// The plain text is passed before the HTML body; the argument order here differs from this
		// method's parameters.
		return MailToSend.FromNewMailMessage( new MailMessageFactory().GetMailMessage( null,
			to == null ? new string[] { } : to.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ),
			cc == null ? new string[] { } : cc.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ),
			bcc == null ? new string[] { } : bcc.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ), subject,
			message, htmlMessage, attachmentsList?.Select( x => x.FileName ).ToArray() ) );
	}

	/// <summary>
	/// generates a mail to send with default values. this Version allows you 
	/// to set a manual from address.
	/// </summary>
	public IMailItem GenerateHtmlMailObjectToSend( string sender, string to, string cc, string bcc, string subject,
		string htmlMessage, string message, IMailAttachment[] attachmentsList ) {
		if ( _oldMailFactory != null ) {
			return _oldMailFactory.GenerateHtmlMailObjectToSend( sender, to, cc, bcc, subject, htmlMessage, message,
				attachmentsList );
		}

		return MailToSend.FromNewMailMessage( new MailMessageFactory().GetMailMessage( sender,
			to == null ? new string[] { } : to.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ),
			cc == null ? new string[] { } : cc.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ),
			bcc == null ? new string[] { } : bcc.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ), subject,
			message, htmlMessage, attachmentsList?.Select( x => x.FileName ).ToArray() ) );
	}

	/// <summary>
	/// generates a mail to send with default values. this Version allows you 
	/// to set a manual from address.
	/// </summary>
	public IMailItem GenerateHtmlMailObjectToSend( string senderAddress, string to, string cc, string bcc,
		string subject, string htmlMessage, string message, string attachments ) {
		if ( _oldMailFactory != null ) {
			return _oldMailFactory.GenerateHtmlMailObjectToSend( senderAddress, to, cc, bcc, subject, htmlMessage,
				message, attachments );
		}

		// Null attachments stay null rather than becoming an empty array, unlike the address
		// lists.
		return MailToSend.FromNewMailMessage( new MailMessageFactory().GetMailMessage( senderAddress,
			to == null ? new string[] { } : to.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ),
			cc == null ? new string[] { } : cc.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ),
			bcc == null ? new string[] { } : bcc.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ), subject,
			message, htmlMessage, attachments?.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ) ) );
	}

	/// <summary>
	/// generates a mail to send with default values. 
	/// </summary>
	public IMailItem GenerateHtmlMailObjectToSend( string to, string cc, string bcc, string subject, string htmlMessage,
		string message, string attachments ) {
		if ( _oldMailFactory != null ) {
			return _oldMailFactory.GenerateHtmlMailObjectToSend( to, cc, bcc, subject, htmlMessage, message,
				attachments );
		}

		return MailToSend.FromNewMailMessage( new MailMessageFactory().GetMailMessage( null,
			to == null ? new string[] { } : to.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ),
			cc == null ? new string[] { } : cc.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ),
			bcc == null ? new string[] { } : bcc.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ), subject,
			message, htmlMessage, attachments?.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries ) ) );
	}
}
