/*
 * Provides a COM-visible help entry point that passes each request on to the HelpCaller singleton.
 * Before doing so it installs a ProductInfoProvider into StaticConfiguration once per process, and
 * it records telemetry for ShowHelp calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Lannetra.Common.WebHelp;
[ComVisible(true)]
[ProgId("Lannetra.Common.WebHelp.ProductHelpCaller")]
[Guid("FF3A15D6-FBFC-4D5E-94C1-FB599E637B94")]
public class ProductHelpCaller
{
	private static ProductHelpCaller _instance;

	private static bool _productInfoProviderSet;

	public static ProductHelpCaller Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new ProductHelpCaller();
			}
			return _instance;
		}
	}

	public ProductHelpCallerFactory.HelpTargetLocation ShowHelp(string chmFilePath, string target, bool isTargetHelpPage)
	{
		InitProductInfoProvider();
		HelpCaller.HelpTargetLocation resultLocation = HelpCaller.Instance.ShowHelp(chmFilePath, target, isTargetHelpPage, out HelpCaller.HelpTargetLocationType locationType);
		// Counts as found only when help ended in the help file and came from local data. Any
		// other location or location type reports false.
		bool wasHelpFileFound = (resultLocation == HelpCaller.HelpTargetLocation.HelpFile) && (locationType == HelpCaller.HelpTargetLocationType.LocalData);
		Telemetry.RecordHelpCall(chmFilePath, target, wasHelpFileFound);
		return resultLocation;
	}

	private static void InitProductInfoProvider()
	{
		// The flag keeps later calls from replacing the provider.
		if (!_productInfoProviderSet)
		{
			StaticConfiguration.ProductInfoProvider = new ProductInfoProvider();
			_productInfoProviderSet = true;
		}
	}

	/// <summary>
	/// Unlike ShowHelp, this path records no telemetry.
	/// </summary>
	internal int HtmlHelpEmulation(IntPtr hWndCaller, string chmFilePath, int hhCommand, int data)
	{
		InitProductInfoProvider();
		return HelpCaller.Instance.HtmlHelpEmulation(hWndCaller, chmFilePath, hhCommand, data);
	}
}
