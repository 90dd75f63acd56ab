using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.Shared.Smapi
{
    /// <summary>
    /// This class encapsulates a simple MAPI call in the MAPISendMail method
    /// </summary>
    public static class SimpleMapiHelper
    {
        /// <summary>
        /// Maps MAPISendMail result codes to readable text; codes that are not listed have no entry
        /// here.
        /// </summary>
        public static readonly Dictionary<uint, string> MapiErrorCodes = new Dictionary<uint, string>
        {
            { 0, "SUCCESS_SUCCESS: The call succeeded and the message was sent." },
            { 1, "MAPI_E_USER_ABORT: The user canceled one of the dialog boxes. No message was sent." },
            { 2, "MAPI_E_FAILURE: One or more unspecified errors occurred. No message was sent." },
            { 3, "MAPI_E_LOGIN_FAILURE: There was no default logon, and the user failed to log on successfully when the logon dialog box was displayed. No message was sent." },
            { 5, "MAPI_E_INSUFFICIENT_MEMORY: There was insufficient memory to proceed. No message was sent." },
            { 9, "MAPI_E_TOO_MANY_FILES: There were too many file attachments. No message was sent." },
            { 10, "MAPI_E_TOO_MANY_RECIPIENTS: There were too many recipients. No message was sent." },
            { 11, "MAPI_E_ATTACHMENT_NOT_FOUND: The specified attachment was not found. No message was sent." },
            { 12, "MAPI_E_ATTACHMENT_OPEN_FAILURE: The specified attachment could not be opened. No message was sent." },
            { 14, "MAPI_E_UNKNOWN_RECIPIENT: A recipient did not appear in the address list. No message was sent." },
            { 15, "MAPI_E_BAD_RECIPTYPE: The type of a recipient was not MAPI_TO, MAPI_CC, or MAPI_BCC. No message was sent." },
            { 18, "MAPI_E_TEXT_TOO_LARGE: The text in the message was too large. No message was sent." },
            { 21, "MAPI_E_AMBIGUOUS_RECIPIENT: A recipient matched more than one of the recipient descriptor structures and MAPI_DIALOG was not set. No message was sent." },
            { 25, "MAPI_E_INVALID_RECIPS: One or more recipients were invalid or did not resolve to any address." },
            { 27, "MAPI_E_UNICODE_NOT_SUPPORTED: The MAPI_FORCE_UNICODE flag is specified and Unicode is not supported. Note: This value can be returned by MAPISendMailW only." },
            { 28, "MAPI_E_ATTACHMENT_TOO_LARGE: The specified attachment was too large. No message was sent." }
        };

        /// <summary>
        /// Recipient class values written into MapiRecipDesc.RecipientClass.
        /// </summary>
        private const uint MAPI_ORIG = 0;
        private const uint MAPI_TO = 1;
        private const uint MAPI_CC = 2;
        private const uint MAPI_BCC = 3;
        /// <summary>
        /// The MAPI_DIALOG flag value for the flFlags argument.
        /// </summary>
        public const uint MapiDialog = 0x00000008;

        /// <summary>
        /// Builds the native message record. It stores only the helpers' pointers, so the helpers
        /// must not be disposed before the send completes.
        /// </summary>
        public static MapiMessage GetSmapiMessage(IMailMessage message,
            SimpleMapiMemoryHelper<MapiRecipDesc> originator,
            SimpleMapiMemoryHelper<MapiRecipDesc> recipients,
            SimpleMapiMemoryHelper<MapiFileDesc> attachments
        )
        {
            var mapiMessage = new MapiMessage
            {
                Subject = message.Subject,
                NoteText = message.Message,
                RecipientCount = recipients.Count,
                Recipients = recipients.Pointer
            };

            // Originator stays IntPtr.Zero when there is no sender, which lets MAPI use its
            // default account.
            if (originator.Count != 0)
                mapiMessage.Originator = originator.Pointer;

            // Files and FileCount stay zero and null when there are no attachments, so no array
            // pointer is passed.
            if (attachments.Count != 0)
            {
                mapiMessage.FileCount = attachments.Count;
                mapiMessage.Files = attachments.Pointer;
            }

            return mapiMessage;
        }

        /// <summary>
        /// Returns zero or one entry. A sender with both address and name empty is treated as
        /// absent.
        /// </summary>
        public static List<MapiRecipDesc> GetOriginators(IMailMessage message)
        {
            if (message.From == null ||
                (string.IsNullOrEmpty(message.From.Address) && string.IsNullOrEmpty(message.From.DisplayName)))
            {
                return new List<MapiRecipDesc>();
            }

            // The "SMTP:" prefix marks the address type. An empty address still becomes "SMTP:".
            var recipient = new MapiRecipDesc
            {
                RecipientClass = MAPI_ORIG,
                Name = message.From.DisplayName,
                Address = $"SMTP:{message.From.Address}"
            };

            return new List<MapiRecipDesc>(1) { recipient };
        }

        /// <summary>
        /// Order is To, then Cc, then Bcc, each tagged with its class; MAPI reads the type from
        /// each entry, not from the position in the array.
        /// </summary>
        public static List<MapiRecipDesc> GetAllRecipients(IMailMessage message)
        {
            var allRecipients = new List<MapiRecipDesc>();

            allRecipients.AddRange(message.To.Select(mailAddress => new MapiRecipDesc
            {
                RecipientClass = MAPI_TO,
                Name = mailAddress.DisplayName,
                Address = $"SMTP:{mailAddress.Address}"
            }));

            allRecipients.AddRange(message.Cc.Select(mailAddress => new MapiRecipDesc
            {
                RecipientClass = MAPI_CC,
                Name = mailAddress.DisplayName,
                Address = $"SMTP:{mailAddress.Address}"
            }));

            allRecipients.AddRange(message.Bcc.Select(mailAddress => new MapiRecipDesc
            {
                RecipientClass = MAPI_BCC,
                Name = mailAddress.DisplayName,
                Address = $"SMTP:{mailAddress.Address}"
            }));
            return allRecipients;
        }

        /// <summary>
        /// The display name is sent separately from the full path, so MAPI can show a name that
        /// differs from the file on disk.
        /// </summary>
        public static List<MapiFileDesc> GetAttachments(IMailMessage message)
        {
            return message.Attachments.Select(att => new MapiFileDesc
            {
                FileName = att.DisplayName,
                PathName = att.FilePath
            }).ToList();
        }

        /// <summary>
        /// Describes a message to be sent or that has been read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class MapiMessage
        {
            /// <summary>
            /// Reserved; must be zero.
            /// </summary>
            public uint Reserved;

            /// <summary>
            /// Pointer to a zero-terminated string that contains the subject of the message.
            /// </summary>
            public string Subject;

            /// <summary>
            /// Pointer to a zero-terminated string that contains the text of the message.
            /// </summary>
            public string NoteText;

            /// <summary>
            /// Pointer to a zero-terminated string that identifies the message class 
            /// (type of the message).
            /// </summary>
            public string MessageType;

            /// <summary>
            /// Pointer to a zero-terminated string that contains the date the message was received.
            /// </summary>
            public string DateReceived;

            /// <summary>
            /// Pointer to a zero-terminated string that contains a conversation thread identifier.
            /// </summary>
            public string ConversationID;

            /// <summary>
            /// Bitmask of flags describing the message. If nonzero, must contain one or more
            /// of the values defined in the following table.
            /// </summary>
            public uint Flags;

            /// <summary>
            /// Pointer to a MapiRecipDesc structure describing the originator of the message.
            /// </summary>
            public IntPtr Originator = IntPtr.Zero;

            /// <summary>
            /// Count of the number of recipients in the message.
            /// </summary>
            public int RecipientCount;

            /// <summary>
            /// If nonzero (NULL), pointer to an array of MapiRecipDesc structures
            /// with RecipientCount number of items. <para/>
            /// Each structure in the array represents an item. 
            /// The recipType member of each structure determines whether 
            /// the item is the originator, a primary recipient, 
            /// or a copy recipient of the message.
            /// </summary>
            public IntPtr Recipients;

            /// <summary>
            /// Count of the number of file attachments included in the message.
            /// </summary>
            public int FileCount;

            /// <summary>
            /// If nonzero (NULL), pointer to an array of MapiFileDesc structures 
            /// with FileCount number of items. <para/>
            /// Each structure in the array represents a file attachment.
            /// </summary>
            public IntPtr Files;
        }


        /// <summary>
        /// Describes a message recipient.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class MapiRecipDesc
        {
            /// <summary>
            /// Reserved; must be zero.
            /// </summary>
            public uint Reserved;

            /// <summary>
            /// Type of recipient and can be one of the values defined in the following table.
            ///
            /// MAPI_ORIG		    :	Indicates that this entry is the originator of the message. <para/>
            /// MAPI_TO				:	Indicates that this entry is a primary message recipient. <para/>
            /// MAPI_CC				:	Indicates that this entry is a copy message recipient.  <para/>
            /// MAPI_BCC			:	Indicates that this entry is a blind copy message recipient.  
            /// </summary>
            public uint RecipientClass;

            /// <summary>
            /// Pointer to a zero-terminated string containing the recipient's name.
            /// </summary>
            public string Name;

            /// <summary>
            /// Pointer to a zero-terminated string containing the recipient's e-mail address.
            /// </summary>
            public string Address;

            /// <summary>
            /// Count of the number of bytes in the entry identifier pointed to by the eid member.
            /// </summary>
            public uint EIDSize;

            /// <summary>
            /// Pointer to an entry identifier associated with the recipient.
            /// </summary>
            public IntPtr EID = IntPtr.Zero;
        }


        /// <summary>
        /// Describes a file attachment.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class MapiFileDesc
        {
            /// <summary>
            /// Reserved; must be zero.
            /// </summary>
            public uint Reserved;

            /// <summary>
            /// Specifies a bitmask of flags for the file attachment. This can be one or more of the values in the following table.<para/>
            /// MAPI_OLE - The file attachment contains an embedded OLE object. If this flag is not set,
            /// MAPI checks the file type to see if its value matches any of the possible OLE
            /// attachment type values. If so, MAPI continues as though MAPI_OLE was set.<para/>
            /// MAPI_OLE_STATIC - The file attachment contains a static embedded OLE object. Note:
            /// This value is not supported in MAPI.
            /// </summary>
            public uint Flags;

            /// <summary>
            /// Optional character position in the message note text where the file attachment
            /// should be rendered. This member can be -1 to place the attachment in the body of the text.
            /// </summary>
            public uint Position = 0xFFFFFFFF;

            /// <summary>
            /// Pointer to a zero-terminated string uniquely identifying the file. The string must
            /// be the full path, including the drive letter, colon, and backslash.
            /// </summary>
            public string PathName;

            /// <summary>
            /// Pointer to the file name. Useful for specifying a different display name for the file
            /// attachment. This member can be NULL, in which case the last element of PathName is used.
            /// </summary>
            public string FileName;

            /// <summary>
            /// Pointer to an OLE object type. This member must be NULL if there is no file
            /// attachment with a MAPI_OLE_STATIC attachment.
            /// </summary>
            public IntPtr FileType = IntPtr.Zero;
        }
    }
}
