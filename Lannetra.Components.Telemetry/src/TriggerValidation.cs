/*
 * Validates triggers before use. An active trigger needs both dates with start before end. A
 * change trigger fills any missing date from the stored data before comparing.
 */
namespace Lannetra.Components.Telemetry
{
 internal static class TriggerValidation
 {
  public static bool IsActiveTriggerValid(TriggerInfo activeTrigger)
  {
   return activeTrigger is object && (activeTrigger.Start.HasValue && 
          activeTrigger.End.HasValue && 
          activeTrigger.Start < activeTrigger.End);
  }

  public static bool IsChangeTriggerValid(TriggerInfo changeTrigger, TelemetryData telemetryData)
  {
   if (changeTrigger == null)
   {
    return false;
   }

   // Example: a change trigger with only an End earlier than the stored start date is rejected.
   var startDate = changeTrigger.Start ?? TelemetryAccessor.GetStartDate(telemetryData);
   var endDate = changeTrigger.End ?? TelemetryAccessor.GetEndDate(telemetryData);

   return startDate < endDate;
  }
 }
}
