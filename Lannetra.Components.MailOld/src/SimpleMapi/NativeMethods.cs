/*
 * P/Invoke entry points into MAPI32.DLL for Simple MAPI: logging on and off, sending, finding,
 * reading and deleting mail, the address dialog, and freeing MAPI-allocated buffers. Every
 * function returns an int status whose values MapiErrorCodes lists. The IntPtr session handle
 * comes from MAPILogon and is passed to the other calls. Strings are marshalled as ANSI, and with
 * BestFitMapping off and ThrowOnUnmappableChar on, a character without an ANSI mapping raises an
 * exception instead of being replaced by a look-alike.
 */
namespace Lannetra.Components.MailOld.SimpleMapi
{
	#region Using Directives

	using System;
	using System.Runtime.InteropServices;
	using System.Text;
	using MapiMessage = Lannetra.Components.Mail.Shared.Smapi.SimpleMapiHelper.MapiMessage;

	#endregion

	internal static class NativeMethods
	{
		/// <summary>
		/// No CharSet is given, so the DllImport default of ANSI applies to this declaration.
		/// </summary>
		[DllImport("MAPI32.DLL", BestFitMapping = false,
			EntryPoint = "MAPISendMail", ThrowOnUnmappableChar = true)]
		internal static extern int MAPISendMail(IntPtr sess, IntPtr hwnd, MapiMessage message,
			int flg, int rsv);

		/// <summary>
		/// The found message ID is written into the StringBuilder, which must already have enough
		/// capacity before the call.
		/// </summary>
		[DllImport("MAPI32.DLL", CharSet = CharSet.Ansi, BestFitMapping = false,
			EntryPoint = "MAPIFindNext", ThrowOnUnmappableChar = true)]
		internal static extern int MAPIFindNext(IntPtr sess, IntPtr hwnd, string typ,
			string seed, int flg, int rsv, StringBuilder id);

		/// <summary>
		/// On success ptrmsg points to a message allocated by MAPI, which has to be released
		/// through MAPIFreeBuffer.
		/// </summary>
		[DllImport("MAPI32.DLL", CharSet = CharSet.Ansi, BestFitMapping = false,
			EntryPoint = "MAPIReadMail", ThrowOnUnmappableChar = true)]
		internal static extern int MAPIReadMail(IntPtr sess, IntPtr hwnd, string id,
			int flg, int rsv, ref IntPtr ptrmsg);

		[DllImport("MAPI32.DLL", BestFitMapping = false,
			EntryPoint = "MAPIFreeBuffer", ThrowOnUnmappableChar = true)]
		internal static extern int MAPIFreeBuffer(IntPtr ptr);

		[DllImport("MAPI32.DLL", CharSet = CharSet.Ansi, BestFitMapping = false,
			EntryPoint = "MAPIDeleteMail", ThrowOnUnmappableChar = true)]
		internal static extern int MAPIDeleteMail(IntPtr sess, IntPtr hwnd, string id,
			int flg, int rsv);
		
		/// <summary>
		/// The chosen recipients arrive as a count in newrec and a MAPI-allocated array in ptrnew,
		/// also released through MAPIFreeBuffer.
		/// </summary>
		[DllImport("MAPI32.DLL", CharSet = CharSet.Ansi, BestFitMapping = false,
			EntryPoint = "MAPIAddress", ThrowOnUnmappableChar = true)]
		internal static extern int MAPIAddress(IntPtr sess, IntPtr hwnd, string caption,
			int editfld, string labels, int recipcount, IntPtr ptrrecips, int flg, int rsv,
			ref int newrec, ref IntPtr ptrnew);

		/// <summary>
		/// The session handle is returned through the ref parameter; it is released again with
		/// MAPILogoff.
		/// </summary>
		[DllImport("MAPI32.DLL", CharSet = CharSet.Ansi, BestFitMapping = false,
			EntryPoint = "MAPILogon", ThrowOnUnmappableChar = true)]
		internal static extern int MAPILogon(IntPtr hwnd, string prf, string pw, int flg,
			int rsv, ref IntPtr sess);

		[DllImport("MAPI32.DLL", BestFitMapping = false,
			EntryPoint = "MAPILogoff", ThrowOnUnmappableChar = true)]
		internal static extern int MAPILogoff(IntPtr sess, IntPtr hwnd, int flg, int rsv);
	}
}
