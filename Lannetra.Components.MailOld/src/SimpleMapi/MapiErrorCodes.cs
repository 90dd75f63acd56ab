namespace Lannetra.Components.MailOld.SimpleMapi
{
	#region using directives

	using System.Diagnostics.CodeAnalysis;

	#endregion

	/// <summary>
	/// Lists the return codes of the Simple MAPI functions
	/// </summary>
	/// <remarks>
	/// https://docs.microsoft.com/de-de/exchange/client-developer/mapi-return-codes
	/// </remarks>
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	internal enum MapiErrorCodes
	{
		/// <summary>
		/// SUCCESS_SUCCESS
		/// </summary>
		SUCCESS_SUCCESS = 0,

		/// <summary>
		/// User canceled the action
		/// </summary>
		MAPI_USER_ABORT = 1,

		/// <summary>
		/// General MAPI failure
		/// </summary>
		MAPI_E_FAILURE = 2,

		/// <summary>
		/// logon failure (1 of 3)
		/// </summary>
		MAPI_E_LOGIN_FAILURE = 3,

		/// <summary>
		/// Disk full (kind of defined, but not used)
		/// </summary>
		MAPI_E_DISK_FULL = 4,

		/// <summary>
		/// Insufficient memory to perform call
		/// </summary>
		MAPI_E_INSUFFICIENT_MEMORY = 5,

		/// <summary>
		/// Block size too small to export messages
		/// </summary>
		MAPI_E_BLK_TOO_SMALL = 6,

		/// <summary>
		/// Too many sessions
		/// </summary>
		MAPI_E_TOO_MANY_SESSIONS = 8,

		/// <summary>
		/// Too many files were specified
		/// </summary>
		MAPI_E_TOO_MANY_FILES = 9,

		/// <summary>
		/// Too many recipients were specified
		/// </summary>
		MAPI_E_TOO_MANY_RECIPIENTS = 10,

		/// <summary>
		/// Attachment not found
		/// </summary>
		MAPI_E_ATTACHMENT_NOT_FOUND = 11,

		/// <summary>
		/// Attachment open failure
		/// </summary>
		MAPI_E_ATTACHMENT_OPEN_FAILURE = 12,

		/// <summary>
		/// Attachment write failure
		/// </summary>
		MAPI_E_ATTACHMENT_WRITE_FAILURE = 13,

		/// <summary>
		/// Unknown recipient
		/// </summary>
		MAPI_E_UNKNOWN_RECIPIENT = 14,

		/// <summary>
		/// Bad recipient type
		/// </summary>
		MAPI_E_BAD_RECIPTYPE = 15,

		/// <summary>
		/// No messages
		/// </summary>
		MAPI_E_NO_MESSAGES = 16,

		/// <summary>
		/// Invalid message
		/// </summary>
		MAPI_E_INVALID_MESSAGE = 17,

		/// <summary>
		/// Text too large
		/// </summary>
		MAPI_E_TEXT_TOO_LARGE = 18,

		/// <summary>
		/// Invalid session
		/// </summary>
		MAPI_E_INVALID_SESSION = 19,

		/// <summary>
		/// Type not supported
		/// </summary>
		MAPI_E_TYPE_NOT_SUPPORTED = 20,

		/// <summary>
		/// A recipient was specified ambiguously
		/// </summary>
		MAPI_E_AMBIGUOUS_RECIPIENT = 21,

		/// <summary>
		/// Message is being modified
		/// </summary>
		MAPI_E_MESSAGE_IN_USE = 22,

		/// <summary>
		/// Network failure
		/// </summary>
		MAPI_E_NETWORK_FAILURE = 23,

		/// <summary>
		/// Invalid edit fields
		/// </summary>
		MAPI_E_INVALID_EDITFIELDS = 24,

		/// <summary>
		/// Invalid recipients
		/// </summary>
		MAPI_E_INVALID_RECIPS = 25,

		/// <summary>
		/// Operation not supported
		/// </summary>
		MAPI_E_NOT_SUPPORTED = 26,
	}
}
