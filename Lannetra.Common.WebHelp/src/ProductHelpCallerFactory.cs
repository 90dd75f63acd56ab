using System.Runtime.InteropServices;

namespace Lannetra.Common.WebHelp;

/// <summary>
/// Holds the result types of a help call; HelpCaller inherits them, so HelpCaller.HelpTargetLocation and
/// ProductHelpCallerFactory.HelpTargetLocation are one enum.
/// </summary>
[ComVisible(true)]
public class ProductHelpCallerFactory
{
	/// <summary>What was shown.</summary>
	public enum HelpTargetLocation
	{
		/// <summary>A help page, from the local help file or from the product's online help.</summary>
		HelpFile,
		/// <summary>A target that is no help page, opened in the browser as given.</summary>
		WebPage
	}

	/// <summary>Where it was shown from.</summary>
	public enum HelpTargetLocationType
	{
		LocalData,
		Online
	}
}
