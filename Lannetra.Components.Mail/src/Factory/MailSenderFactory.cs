/*
 * Maps a mail sender type to a new sender object, logging every request and recording the chosen
 * sender's name in telemetry. Default requests first read the Windows default mail client from the
 * registry, then follow the same path as explicit types. The COM-visible instance methods and the
 * static async methods all end in GetBaseMailSender, so the returned BaseMailSender serves as both
 * IMailSender and IMailSenderAsync. A context help item acts as a stop switch that blocks the
 * Microsoft Graph sender.
 */
using System;
using System.Runtime.InteropServices;
using Lannetra.Components.Mail.Helper;
using Lannetra.Components.Mail.MailSender;
using Lannetra.Components.Mail.MailSender.GenericOnlineMail;
using Lannetra.Components.Mail.MailSender.OAuth2;
using Lannetra.Components.Mail.MailSender.Outlook;
using Lannetra.Components.Mail.MailSender.Smapi;
using Lannetra.Components.Mail.MailSender.Smtp;
using Lannetra.Components.Mail.Shared.Enums;
using Lannetra.Components.Mail.Shared.Exceptions;
using Lannetra.Components.Mail.Shared.Interface;
using Lannetra.Components.Telemetry;
using Lannetra.Components.Telemetry.COM;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Lannetra.Components.Mail.Factory
{
    [ComVisible( true )]
    [Guid( "5072F77F-DCBA-4280-9A5C-53FD6476BD44" )]
    [ClassInterface( ClassInterfaceType.None )]
    [ProgId("Lannetra.Components.Mail.MailSenderFactory")]
    public class MailSenderFactory : IMailSenderFactory
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public static MailSenderType GetDefaultMailSenderType()
        {
            // Returns None when the registry value is missing or names a client other than Outlook
            // or Thunderbird, and GetBaseMailSender throws for None through its default branch.
            return MailEnvironment.GetWindowsDefaultMailClient();
        }

        public IMailSender GetDefaultMailSender()
        {
            _logger.Info( "default mail sender was requested from factory" );
            return GetMailSender( GetDefaultMailSenderType() );
        }

        public IMailSender GetMailSender( MailSenderType type )
        {
            _logger.Info( $"mail sender of type {type} was requested from factory" );
            return GetBaseMailSender( type );
        }

        public static IMailSenderAsync GetDefaultAsyncMailSender()
        {
            _logger.Info( "async default mail sender was requested from factory" );
            return GetAsyncMailSender( GetDefaultMailSenderType() );
        }

        public static IMailSenderAsync GetAsyncMailSender( MailSenderType type )
        {
            _logger.Info( $"async mail sender of type {type} was requested from factory" );
            // The same BaseMailSender is returned here, typed as the async interface.
            return GetBaseMailSender( type );
        }

        private static BaseMailSender GetBaseMailSender( MailSenderType type )
        {
	        BaseMailSender baseMailSender;

	        switch( type )
	        {
                case MailSenderType.MicrosoftOutlook:
			        baseMailSender = new OutlookMailSender();
			        break;

		        // Thunderbird is served through the Simple MAPI sender rather than a
		        // client-specific one.
		        case MailSenderType.MozillaThunderbird:
			        baseMailSender = new SimpleMapiMailSender();
			        break;

		        case MailSenderType.GenericSmtp:
			        baseMailSender = new SmtpMailSender();
			        break;

		        case MailSenderType.MicrosoftGraph:
                    // The switch is on when the help item exists. HasHelpItem returns false when
                    // the lookup throws, so a failing help manager leaves Graph enabled.
                    if ( !ContextHelpHelper.HasHelpItem( "Lannetra.Components.MicrosoftGraph.StopSwitch" ) )
                        baseMailSender = new OAuth2MailSender();
                    else
                        throw new TallatixMailException( "OAuth2 with Microsoft Graph was deactivated by stop switch" );
			        break;

		        case MailSenderType.GenericOnlineMail:
			        baseMailSender = new GenericOnlineMailSender();
			        break;

		        // None and any value without a case above land here.
		        default:
			        throw new TallatixMailException( $"could not get mail sender with type '{type}'" );
	        }

            // Logging and telemetry happen only after a sender was built; every throwing branch
            // skips both.
            _logger.Info( "mail sender '" + baseMailSender.Name + "' was returned from factory" );
            SetTelemetryInfo(baseMailSender.Name);

            return baseMailSender;
        }

        private static void SetTelemetryInfo(string defaultClientName)
        {
            // A null telemetry instance skips the record via the null-conditional call. A failed
            // cast or record call is caught below and only logged, so telemetry can never keep the
            // sender from being returned.
            try
            {
                ((Telemetry.COM.ITelemetry)Telemetry.Telemetry.GetCurrentInstance())?.AddRecordCompanyIndependent(
                    new Record("Components.Mail",
                        new Field("DefaultClient", defaultClientName, AggregationType.Overwrite)));
            }
            catch (Exception e)
            {
                _logger.Log(LogLevel.Error, $"Fail to update mail client record: {e.Message}");
            }
        }
    }
}
