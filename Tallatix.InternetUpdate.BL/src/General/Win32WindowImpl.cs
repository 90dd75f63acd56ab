using System;
using System.Windows.Forms;

namespace Tallatix.InternetUpdate.BL
{
	/// <summary>
	/// IWin32Window over a window handle.
	/// </summary>
	public class Win32WindowImpl : IWin32Window
	{
		public Win32WindowImpl(IntPtr handle)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; }
	}
}
