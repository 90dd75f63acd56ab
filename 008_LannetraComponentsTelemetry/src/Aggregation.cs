using System;
using System.Globalization;

namespace Lannetra.Components.Telemetry
{
    public enum AggregationType
    {
        /// <summary>Zahlenwerte werden addiert.</summary>
        Sum,
        /// <summary>Der zuletzt gemessene Wert bleibt stehen.</summary>
        Last,
        /// <summary>Der neue Wert überschreibt den gespeicherten.</summary>
        Overwrite
    }

    /// <summary>
    /// Verbindet den gespeicherten Wert eines Feldes mit dem neuen Wert.
    /// </summary>
    public delegate object AggregationDelegate(object storedValue, object newValue);

    public static class AggregationDelegates
    {
        public static AggregationDelegate GetAggregationDelegate(AggregationType aggregationType)
        {
            switch (aggregationType)
            {
                case AggregationType.Sum:
                    return Sum;
                case AggregationType.Last:
                case AggregationType.Overwrite:
                    return Replace;
                default:
                    throw new ArgumentOutOfRangeException(nameof(aggregationType));
            }
        }

        private static object Sum(object storedValue, object newValue)
        {
            return Convert.ToDecimal(storedValue, CultureInfo.InvariantCulture) + Convert.ToDecimal(newValue, CultureInfo.InvariantCulture);
        }

        private static object Replace(object storedValue, object newValue)
        {
            return newValue;
        }
    }
}
