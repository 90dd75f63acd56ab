using Microsoft.Win32;


namespace Lannetra.Components.MailOld.Export
{
	/// <summary>
	/// Provides configuration options as static properties for how the <see cref="MsgExport"/>
	/// should be handled.
	/// </summary>
	public static class MsgExportOptions
	{
		private const string RegPath = @"Software\Tallatix\Tallatix\Optionen";
		private const string RegKeyUseMailExportFallback = "UseMsgExportFallback";
		private const string RegKeyMsgExportFallbackPath = "MsgExportFallbackPath";

		/// <summary>
		/// Should the <see cref="MsgExportConnector"/> be used when mail connection could not
		/// be established.
		/// </summary>
		public static bool UseMsgExportFallback
		{
			get
			{
				using (RegistryKey registry = Registry.CurrentUser.OpenSubKey(RegPath))
				{
					if (registry == null)
					{
						return false;
					}

					// Values are stored as strings; both "True"/"False" and "1"/"0" are accepted,
					// anything else reads as false.
					string val = registry.GetValue(RegKeyUseMailExportFallback) as string;
					if (!bool.TryParse(val, out bool value))
					{
						return val == "1";
					}

					return value;
				}
			}

			set
			{
				// Written as "1"/"0", which the getter accepts through its fallback.
				SetRegValue(RegPath, RegKeyUseMailExportFallback, value ? "1" : "0");
			}
		}

		/// <summary>
		/// The path where the .msg files should be stored.
		/// </summary>
		/// <remarks>
		/// If is not given and requested via <see cref="MsgExport.GetExportPath"/>,
		/// then the path is requested to be set via an input dialog (in UI environments) otherwise no path is available.
		/// </remarks>
		public static string MsgExportFallbackPath
		{
			get
			{
				using (RegistryKey registry = Registry.CurrentUser.OpenSubKey(RegPath))
				{
					if (registry == null)
					{
						return null;
					}

					// Null when the value is missing or not a string, which triggers the folder
					// prompt.
					return registry.GetValue(RegKeyMsgExportFallbackPath) as string;
				}
			}

			set
			{
				SetRegValue(RegPath, RegKeyMsgExportFallbackPath, value);
			}
		}

		private static void SetRegValue(string path, string key, string value)
		{
			RegistryKey registry = Registry.CurrentUser.OpenSubKey(path, true);
			if (registry == null)
			{
				registry = Registry.CurrentUser.CreateSubKey(path);
				if (registry == null)
				{
					return;
				}
			}

			// Assigning null removes the value, so the next read asks for a folder again.
			if (value == null)
			{
				registry.DeleteValue(key, throwOnMissingValue: false);
			}
			else
			{
				registry.SetValue(key, value);
			}
			// Only disposed on the normal path; an exception from SetValue or DeleteValue skips
			// this.
			registry.Dispose();
		}
	}
}
