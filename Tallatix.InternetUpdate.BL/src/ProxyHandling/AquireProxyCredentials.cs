using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Security;
using System.Windows.Forms;

namespace Tallatix.InternetUpdate.BL.ProxyHandling
{
 /// <summary>
 /// Shows the Windows credential dialog and returns the entered user name and password.
 /// DO_NOT_PERSIST is always set, so the dialog never stores anything.
 /// </summary>
 public class AquireProxyCredentials
 {
  //Provides access to Win32 Credentials User Interface (DLL: credui.dll)
  private static class CREDUI
  {
   /// <summary>
   /// The sizes passed must stay within the StringBuilder capacities, because the native call
   /// writes into those buffers.
   /// </summary>
   public const Int32 MAX_MESSAGE_LENGTH = 100;
   public const Int32 MAX_CAPTION_LENGTH = 100;
   public const Int32 MAX_GENERIC_TARGET_LENGTH = 100;
   public const Int32 MAX_DOMAIN_TARGET_LENGTH = 100;
   public const Int32 MAX_USERNAME_LENGTH = 100;
   public const Int32 MAX_PASSWORD_LENGTH = 100;

   //Win32 API call
   [DllImport("credui", EntryPoint = "CredUIPromptForCredentialsW", CharSet = CharSet.Unicode)]
   public static extern ReturnCodes PromptForCredentials(
    ref INFO credUiInfo,
    string targetName,
    IntPtr reserved1,
    int iError,
    StringBuilder userName,
    int maxUserName,
    StringBuilder password,
    int maxPassword,
    [MarshalAs(UnmanagedType.Bool)] ref bool pfSave,
    CREDUI_FLAGS flags
   );

   [Flags]
   public enum CREDUI_FLAGS
   {
    /// <summary>
    /// The credential to be stored is the incorrect password.  
    /// </summary>
    INCORRECT_PASSWORD = 0x1,

    /// <summary>
    /// Do not store the credential.  
    /// </summary>
    DO_NOT_PERSIST = 0x2,

    /// <summary>
    /// The caller is requesting that the credential be stored as a 
    /// network administrator credential; if the caller is not a 
    /// network administrator, the stored credential is stored as a 
    /// generic credential. This option is only valid for
    /// domain-password credentials.
    /// </summary>
    REQUEST_ADMINISTRATOR = 0x4,

    /// <summary>
    /// Do not allow certificates to be used.
    /// </summary>
    EXCLUDE_CERTIFICATES = 0x8,


    /// <summary>
    /// Only allow certificates to be used.
    /// </summary>
    REQUIRE_CERTIFICATE = 0x10,

    /// <summary>
    /// Display the save checkbox as unchecked.
    /// </summary>
    SHOW_SAVE_CHECK_BOX = 0x40,

    /// <summary>
    /// Always show the dialog box.
    /// </summary>
    ALWAYS_SHOW_UI = 0x80,

    /// <summary>
    /// Only allow smart cards to be used.
    /// </summary>
    REQUIRE_SMARTCARD = 0x100,

    /// <summary>
    /// Allow blank passwords to be returned from the function.
    /// </summary>
    PASSWORD_ONLY_OK = 0x200,

    /// <summary>
    /// Validate the name of the user returned.
    /// </summary>
    VALIDATE_USERNAME = 0x400,

    /// <summary>
    /// Return a fully qualified username.
    /// </summary>
    COMPLETE_USERNAME = 0x800,

    /// <summary>
    /// Persist: {Not implemented.}
    /// </summary>
    PERSIST = 0x1000,

    /// <summary>
    /// This is a server credential.
    /// </summary>
    SERVER_CREDENTIAL = 0x4000,

    /// <summary>
    /// Tell UI to expect a confirmation when it was returned. 
    /// </summary>
    EXPECT_CONFIRMATION = 0x20000,

    /// <summary>
    /// This is a generic credential.
    /// </summary>
    GENERIC_CREDENTIALS = 0x40000,

    /// <summary>
    /// Lets prompt with the user name.
    /// </summary>
    USERNAME_TARGET_CREDENTIALS = 0x80000,

    /// <summary>
    /// Do not allow the user to change the username provided
    /// </summary>
    KEEP_USERNAME = 1 << 20
   }


   //Contains information used to configure the appearance of a
   //credential dialog box displayed by the Win32 function CredUIPromptForCredentialsW.
   public struct INFO
   {
    /// <summary>
    /// Field order and types must match the native CREDUI_INFOW layout, since the struct is
    /// marshalled by position.
    /// </summary>
    public Int32 cbSize;
    public IntPtr hwndParent;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string pszMessageText;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string pszCaptionText;
    public IntPtr hbmBanner;
   }


   public enum ReturnCodes : int
   {
    NO_ERROR = 0,
    ERROR_INVALID_PARAMETER = 87,
    ERROR_INSUFFICIENT_BUFFER = 122,
    ERROR_INVALID_FLAGS = 1004,
    ERROR_NOT_FOUND = 1168,
    ERROR_CANCELLED = 1223,
    ERROR_NO_SUCH_LOGON_SESSION = 1312,
    ERROR_INVALID_ACCOUNT_NAME = 1315,
   }
  }

  //Method for getting reference to Main Window
  private static IntPtr GetMainwindowHwnd()
  {
   // Zero shows the dialog without an owner window.
   return IntPtr.Zero;
  }

   public static bool GetCredentials(string caption, string message, string targetName, out StringBuilder userName, bool allowUserNameEditing, SecureString password)
  {
   if (password == null) {
    throw new ArgumentNullException("password");
   }

   userName = new StringBuilder(CREDUI.MAX_USERNAME_LENGTH);


   StringBuilder passwordBuilder = new StringBuilder(CREDUI.MAX_PASSWORD_LENGTH);
   bool save = false;

   CREDUI.INFO credui = new CREDUI.INFO();
   credui.hwndParent = GetMainwindowHwnd();
   credui.pszCaptionText = caption;
   credui.pszMessageText = message;
   // The API checks cbSize to recognise the structure. Marshal.SizeOf gives the marshalled size,
   // not the managed one.
   credui.cbSize = Marshal.SizeOf(credui);

   CREDUI.CREDUI_FLAGS flags = CREDUI.CREDUI_FLAGS.DO_NOT_PERSIST | CREDUI.CREDUI_FLAGS.GENERIC_CREDENTIALS;
   if (!allowUserNameEditing) {
    // KEEP_USERNAME locks the user name field to what the buffer holds, which is empty here.
    flags |= CREDUI.CREDUI_FLAGS.KEEP_USERNAME;    
   }

   CREDUI.ReturnCodes returnCode = CREDUI.PromptForCredentials(
    ref credui, targetName, IntPtr.Zero, 0, userName, CREDUI.MAX_USERNAME_LENGTH, passwordBuilder, CREDUI.MAX_PASSWORD_LENGTH, ref save, flags);


   switch (returnCode) {
    // Cancel shares this branch, so the password buffer is copied either way. Only the return
    // value tells the caller whether the user confirmed.
    case CREDUI.ReturnCodes.ERROR_CANCELLED:
    case CREDUI.ReturnCodes.NO_ERROR:
     password.Clear();

     string pwStr = passwordBuilder.ToString();
     // Copied one char at a time because SecureString has no string constructor. The Clear above
     // drops any earlier content of the caller's instance.
     foreach (char c in pwStr) {
      password.AppendChar(c);
     }

     break;

    default:
     // Any other code, such as invalid flags or a buffer error, becomes an
     // InvalidOperationException with the code in the inner exception.
     throw new InvalidOperationException("Proxy-Authentifizierung notwendig - Dialog für User und Password kann nicht angezeigt werden",
                                         new ArgumentException(string.Format("CREDUI.PromptForCredentials returned an error: {0}", returnCode)));

   }
   return returnCode == CREDUI.ReturnCodes.NO_ERROR;
  }
 }
}
