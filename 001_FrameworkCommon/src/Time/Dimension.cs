/*
 * Maps a DateTime to a DimensionInstance through one evaluator delegate. Subclasses set it
 * themselves, or the internal constructor compiles it from an expression. The three-argument
 * Evaluate first shifts interval-ending timestamps back by one interval.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace Framework.Common.Time
{
    /// <summary>
    /// Represents a flexible time dimension such as hour-of-day, day-of-month, day-of-week, week-of-month, month-of-year
    /// </summary>
    public class Dimension
    {
        public string Name { get; protected set; }
        internal Func<DateTime, DimensionInstance> Evaluator { get; set; }

        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public virtual DimensionInstance[] Instances { get; private set; }
        /// <summary>
        /// A primitive dimension; it sets its own name and evaluator.
        /// </summary>
        protected Dimension()
        {
        }

        internal Dimension(string name, Expression<Func<DateTime, DimensionInstance>> expression,
            DimensionInstance[] instances)
        {
            Name = name;
            Instances = instances;
            Evaluator = expression.Compile();
        }

        public DimensionInstance Evaluate(DateTime dateTime)
        {
            return Evaluator.Invoke(dateTime);
        }

        public DimensionInstance Evaluate(DateTime dateTime, DimensionIntervalType intervalType, TimeSpan interval)
        {
            // A reading stamped at the end of its interval belongs to the interval it closes. For
            // example, an hourly reading ending at 01:00 is evaluated at 00:00, so an hour-of-day
            // dimension gives hour 0.
            var evaluationTime = (intervalType == DimensionIntervalType.IntervalEnding) ? dateTime - interval : dateTime;
            return Evaluate(evaluationTime);

        }
    }
}
