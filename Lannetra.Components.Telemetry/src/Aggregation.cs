using System;
using System.Globalization;

namespace Lannetra.Components.Telemetry
{
    public enum AggregationType
    {
        /// <summary>Numbers are added up.</summary>
        Sum,
        /// <summary>The last measured value is kept.</summary>
        Last,
        /// <summary>The new value overwrites the stored one.</summary>
        Overwrite
    }

    /// <summary>
    /// Combines the stored value of a field with the new value.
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
