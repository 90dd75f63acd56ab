/*
 * Applies telemetry triggers from a context-help XML item. It parses the item, takes its trigger
 * element and derives the installation date. It then runs the delete trigger, the change trigger
 * and the active trigger in that order on the same Telemetry instance. Delete and change can
 * remove the existing data first. The active trigger runs last and creates new telemetry only when
 * no telemetry file exists and the selection check passes.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Lannetra.Components.Telemetry
{
 internal class TelemetryCreator
 {
  public static void ExecuteTrigger(Telemetry telemetry, string databaseId, int daysSinceInstallation, string contextHelpItemXml)
  {
   if (string.IsNullOrWhiteSpace(contextHelpItemXml))
   {
    return;
   }

   // Malformed XML makes XDocument.Parse throw, and nothing here catches it.
   var contextHelpItem = XDocument.Parse(contextHelpItemXml.Trim()).Root;
   var triggerElement = ContextHelpItemXml.GetTriggerElement(contextHelpItem);

   // Example: daysSinceInstallation 10 gives midnight ten days before today; a negative value
   // gives a future date.
   DateTime installationDate = DateTime.Now.Date.AddDays(-daysSinceInstallation);

   ApplyTrigger(triggerElement, telemetry, installationDate, databaseId);
  }

  private static void ApplyTrigger(XElement triggerElement, Telemetry telemetry, DateTime installationDate, string databaseId)
  {
   if (triggerElement == null)
   {
    return;
   }

   ApplyDeleteTrigger(telemetry, triggerElement);
   ApplyChangeTrigger(telemetry, triggerElement, installationDate);
   ApplyActiveTrigger(telemetry, triggerElement, databaseId, installationDate);
  }

  private static void ApplyActiveTrigger(Telemetry telemetry, XElement triggerElement, string databaseId, DateTime installationDate)
  {
   if (telemetry.Storage.IsTelemetryFileExisting())
   {
    return;
   }

   var activeTrigger = ContextHelpItemXml.GetMatchingActiveMeasurement(triggerElement,
                                                                       telemetry.MaterialNr,
                                                                       telemetry.Version,
                                                                       installationDate);
   if (!TriggerValidation.IsActiveTriggerValid(activeTrigger))
   {
    return;
   }

   // Data is created only when DiceRoll selects this installation from the trigger's percentage
   // and the unique id. Start and End are known to have values because validation passed.
   if (DiceRoll.HasWinningTicket(activeTrigger.Percentage, UniqueIdProvider.GetUniqueId()))
   {
    HeadInfo headInfo = new HeadInfo(telemetry.MaterialNr, databaseId, installationDate, activeTrigger.Start.Value, activeTrigger.End.Value,
                                     activeTrigger.SessionName);
    CreateTelemetry(telemetry, headInfo, telemetry.Version);
   }
  }

  private static void ApplyChangeTrigger(Telemetry telemetry, XElement triggerElement, DateTime installationDate)
  {
   TelemetryData telemetryData = telemetry.TelemetryData;
   if (!telemetryData.IsExisting)
   {
    return;
   }

   string existingSessionName = TelemetryAccessor.GetSessionName(telemetryData);
   var changeTrigger = ContextHelpItemXml.GetMatchingChangedTrigger(triggerElement, existingSessionName, installationDate);

   if (!TriggerValidation.IsChangeTriggerValid(changeTrigger, telemetryData))
   {
    return;
   }

   ApplyChangeTrigger(telemetry, changeTrigger);
  }

  /// <summary>
  /// A change whose start lies in the future deletes the existing data instead of rescheduling it.
  /// Otherwise only the dates the trigger provides are overwritten, and the data is saved again.
  /// </summary>
  private static void ApplyChangeTrigger(Telemetry telemetry, TriggerInfo changeTrigger)
  {
   if (changeTrigger.Start > DateTime.Now)
   {
    telemetry.DeleteTelemetryData();
    return;
   }

   TelemetryData telemetryData = telemetry.TelemetryData;
   if (!telemetryData.IsExisting)
   {
    return;
   }

   ChangeMeasurement(telemetryData, changeTrigger);
   telemetry.Storage.SaveTelemetryData(telemetryData);
  }

  private static void ApplyDeleteTrigger(Telemetry telemetry, XElement triggerElement)
  {
   if (!telemetry.TelemetryData.IsExisting)
   {
    return;
   }

   var sessionsToDelete = ContextHelpItemXml.GetMeasurementsToDelete(triggerElement);

   DeleteSessions(telemetry, sessionsToDelete);
  }

  /// <summary>
  /// Does nothing when a telemetry file already exists, so existing data is never overwritten.
  /// </summary>
  public static void CreateTelemetry(Telemetry telemetry, HeadInfo headInfo, string firstUsedVersion)
  {
   if (telemetry.Storage.IsTelemetryFileExisting())
   {
    return;
   }

   var telemetryData = TelemetryAccessor.BuildNewTelemetry(headInfo, firstUsedVersion);
   telemetry.Storage.SaveTelemetryData(telemetryData);
  }

  private static void ChangeMeasurement(TelemetryData telemetryData, TriggerInfo changeTrigger)
  {
   if (changeTrigger.Start.HasValue)
   {
    TelemetryAccessor.SetStartDate(telemetryData, changeTrigger.Start.Value);
   }

   if (changeTrigger.End.HasValue)
   {
    TelemetryAccessor.SetEndDate(telemetryData, changeTrigger.End.Value);
   }
  }

  /// <summary>
  /// Deletes the data only when the current session name appears in the trigger's delete list.
  /// </summary>
  private static void DeleteSessions(Telemetry telemetry, System.Collections.Generic.IEnumerable<string> sessionsToDelete)
  {
   string existingSessionName = TelemetryAccessor.GetSessionName(telemetry.TelemetryData);
   if (sessionsToDelete.Contains(existingSessionName))
   {
    telemetry.DeleteTelemetryData();
   }
  }
 }
}
