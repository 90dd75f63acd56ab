/*
 * Holds a named value for telemetry, with an optional aggregation delegate, and exposes the name
 * and value to COM clients through explicit COM.IField members that return the public properties.
 * The constructors chain into the delegate-taking one: the AggregationType overload resolves its
 * delegate through AggregationDelegates, and the name/value overload passes null. That constructor
 * validates its arguments in throwing mode before storing them, while IsValid repeats the same
 * checks without throwing.
 */
using Lannetra.Components.Telemetry.COM;
using System;

namespace Lannetra.Components.Telemetry
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("19CBF259-E8CC-47DE-A85A-467A03AA116F")]
    public class Field : COM.IField, IField
    {
        string COM.IField.Name
        {
            get { return this.Name; }
        }

        object COM.IField.Value
        {
            get { return this.Value; }
        }

        /// <summary>
        /// Leaves Name and Value null, and their setters are private, so IsValid reports false for
        /// such an instance.
        /// </summary>
        public Field() { }

        public string Name { get; private set; }

        public object Value { get; private set; }

        public int AggregationCount { get; internal set; }

        internal string Version { get; set; }

        internal AggregationDelegate Aggregation { get; set; }

        internal string AggregationType { get; set; }
        public COM.IAggregateCallback Callback { get; set; }

        internal bool IsValid { get { return IsArgumentsValid(this.Name, this.Value, false); } }

        public Field(string name, object value) : this(name, value, null) { }
        /// <summary>
        /// Creates a new Field with an AggregationType.
        /// </summary>
        public Field(string name, object value, AggregationType aggregationType)
            : this(name, value, AggregationDelegates.GetAggregationDelegate(aggregationType))
        { }
        /// <summary>
        /// Creates a new Field with an AggregationDelegate.
        /// </summary>
        /// <param name="name">Field name</param>
        /// <param name="value">Field value</param>
        /// <param name="aggregation">Aggregation Delegate</param>
        public Field(string name, object value, AggregationDelegate aggregation)
        {
            // Validation runs before any property is assigned.
            Wrapper.Try(() => { IsArgumentsValid(name, value, true); });
                
            this.Name = name;
            this.Value = value;
            this.Aggregation = aggregation;
        }

        /// <summary>
        /// The name is checked before the value, so ("", null) fails on the name. ("x", null) fails
        /// on the value, and ("x", 0) passes because only null is rejected.
        /// </summary>
        static bool IsArgumentsValid(string name, object value, bool throws)
        {
            if (string.IsNullOrEmpty(name))
                if (throws) 
                    throw new ArgumentException("field name is null or empty");
                else
                    return false;

            if (value == null)
                if (throws)
                    throw new ArgumentNullException("value");
                else
                    return false;

            return true;
        }
    } // class field
} // end
