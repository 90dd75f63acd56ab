/*
 * Decides the telemetry state from the session's start and end dates, whether data exists, and
 * whether everything is on board. The state then tells whether new records are accepted, which
 * holds in New, InProgress and AboutToEnd.
 */
namespace Lannetra.Components.Telemetry
{
 internal static class StateParser
 {
  public static TelemetryState GetState(TelemetryData telemetryData)
  {
   var sessionStartDate = TelemetryAccessor.GetStartDate(telemetryData);
   var sessionEndDate = TelemetryAccessor.GetEndDate(telemetryData);
   var isAllOnBoard = TelemetryAccessor.IsAllOnBoard(telemetryData);
   var isDataExisting = TelemetryAccessor.IsDataExisting(telemetryData);

   return GetState(TimeCompare.GetCurrentTimeRelation(sessionStartDate, sessionEndDate), isDataExisting, isAllOnBoard);
  }

  public static bool IsAcceptingRecords(TelemetryData telemetryData)
  {
   var state = GetState(telemetryData);

   return IsWithinMeasurement(state);
  }

  /// <summary>
  /// Example: a current time after the end date with isAllOnBoard false gives AboutToEnd, which
  /// still accepts records; only when everything is on board does it become Ended. Before the
  /// start, or any other relation, gives Idle.
  /// </summary>
  private static TelemetryState GetState(TemporalRelation currentTemporalRelation, bool isDataExisting,
                                         bool isAllOnBoard)
  {
   switch (currentTemporalRelation)
   {
    case TemporalRelation.Within:
     if (!isDataExisting)
     {
      return TelemetryState.New;
     }

     return TelemetryState.InProgress;

    case TemporalRelation.After:
     if (!isAllOnBoard)
     {
      return TelemetryState.AboutToEnd;
     }

     return TelemetryState.Ended;

    case TemporalRelation.Before:
    default:
     return TelemetryState.Idle;
   }
  }

  private static bool IsWithinMeasurement(TelemetryState state)
  {
   return state == TelemetryState.New || state == TelemetryState.InProgress || state == TelemetryState.AboutToEnd;
  }
 }
}
