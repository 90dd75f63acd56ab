using System;

namespace Lannetra.Components.Telemetry
{
    internal static class TimeCompare
    {
        /// <summary>
        /// Lage von jetzt zum Zeitraum [start, end]: davor, darin oder danach.
        /// </summary>
        public static TemporalRelation GetCurrentTimeRelation(DateTime start, DateTime end)
        {
            var now = DateTime.Now;
            if (now < start)
            {
                return TemporalRelation.Before;
            }
            return now > end ? TemporalRelation.After : TemporalRelation.Within;
        }
    }
}
