using System.IO;
using Lannetra.Components.Telemetry;

namespace Lannetra.Common.WebHelp;

internal static class Telemetry
{
	/// <summary>
	/// Counts the help call in the current telemetry session (record "Components.WebHelp", company-independent):
	/// found or not found in the local help file, and the last help file and target.
	/// </summary>
	public static void RecordHelpCall(string chmFilePath, string target, bool wasHelpFileFound)
	{
		var telemetry = Lannetra.Components.Telemetry.Telemetry.GetCurrentInstance();
		telemetry?.AddRecord(new Record("Components.WebHelp",
			new Field(wasHelpFileFound ? "FoundInHelpFile" : "NotFoundInHelpFile", 1, AggregationType.Sum),
			new Field("LastTarget", Path.GetFileName(chmFilePath ?? "") + "::" + target, AggregationType.Last)), true);
	}
}
