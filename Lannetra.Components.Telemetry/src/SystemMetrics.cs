/*
 * Wraps native calls for touch detection and per-monitor DPI, falling back to safe defaults when
 * those calls fail. GetDpi is called once for each screen and DPI type.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace Lannetra.Components.Telemetry
{
    using System;

 internal static class SystemMetrics
 {
  /// <summary>
  /// These values are passed unchanged to the native GetDpiForMonitor call, so they must keep their
  /// numbers.
  /// </summary>
  public enum DpiType
  {
   Effective = 0,
   Angular = 1,
   Raw = 2,
  }

  [DllImport("user32.dll")]
  public static extern int GetSystemMetrics(int nIndex);

  [DllImport("User32.dll")]
  private static extern IntPtr MonitorFromPoint([In] System.Drawing.Point pt, [In] uint dwFlags);

  [DllImport("Shcore.dll")]
  private static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] DpiType dpiType, out uint dpiX,
                                                out uint dpiY);

  public static bool IsTouchEnabled()
  {
   // Index 95 is passed to GetSystemMetrics; any positive result counts as touch enabled. Without
   // user32 (DllNotFoundException) touch counts as not enabled.
   try
   {
    return GetSystemMetrics(95) > 0;
   }
   catch (Exception)
   {
    return false;
   }
  }

  /// <summary>
  /// Picks the monitor from a point one pixel inside the screen's top-left corner. If either native
  /// call throws, for example because Shcore.dll is missing, it falls back to the desktop DPI from
  /// Graphics, which is the same for every screen.
  /// </summary>
  public static void GetDpi(Screen screen, DpiType dpiType, out int dpiX, out int dpiY)
  {
   try
   {
    var hmonitor = MonitorFromPoint(
        new System.Drawing.Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1), 2);
    GetDpiForMonitor(hmonitor, dpiType, out var x, out var y);
    dpiX = (int)x;
    dpiY = (int)y;
   }
   catch
   {
    using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
    {
     dpiX = (int)g.DpiX;
     dpiY = (int)g.DpiY;
    }
   }
  }
 }
}
