using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;

namespace Lannetra.Common.WebHelp;

internal static class StaticConfiguration
{
	public static ProductInfoProvider ProductInfoProvider { get; set; }
}

/// <summary>
/// The product that calls the help: its name comes from the calling program; its online help lies under the
/// base address in HKCU\Software\Tallatix\WebHelp\OnlineHelpUrl (default https://hilfe.vendor.example/).
/// </summary>
internal class ProductInfoProvider
{
	private const string SettingsKey = @"HKEY_CURRENT_USER\Software\Tallatix\WebHelp";

	public string ProductName
	{
		get
		{
			Assembly entryAssembly = Assembly.GetEntryAssembly();
			string product = entryAssembly?.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
			if (!string.IsNullOrEmpty(product))
			{
				return product;
			}
			return entryAssembly?.GetName().Name ?? Process.GetCurrentProcess().ProcessName;
		}
	}

	public string OnlineHelpUrl
	{
		get
		{
			string url = Registry.GetValue(SettingsKey, "OnlineHelpUrl", null) as string;
			return string.IsNullOrEmpty(url) ? "https://hilfe.vendor.example/" : url;
		}
	}

	/// <summary>The address of a help page in the product's online help.</summary>
	public string GetOnlineHelpAddress(string helpPage)
	{
		return OnlineHelpUrl.TrimEnd('/') + "/" + Uri.EscapeDataString(ProductName) + "/" + (helpPage ?? "").Replace('\\', '/').TrimStart('/');
	}
}
