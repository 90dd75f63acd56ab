using System;

namespace Lannetra.Components.Telemetry
{
    internal static class TimeCompare
    {
        /// <summary>
        /// Where now lies relative to [start, end]: before, within or after.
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
