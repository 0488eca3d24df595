using System;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace Framework.Interfaces.CommonDataStructures {
    /// <summary>
    /// Holds only UTC ticks. The offset of the source value is discarded, so equality and ordering
    /// compare instants only.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://contracts.example/power/services/2012/01/CommonDataStructures", Name = "Timestamp")]
    public struct Timestamp : IComparable<Timestamp> {
        #region Properties
        [DataMember(Name = "UtcTicks", Order = 0)]
        public long UtcTicks { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Compares instead of subtracting, because the difference of two longs near the ends of
        /// the range would overflow.
        /// </summary>
        public int CompareTo( Timestamp other ) {
            if( other.UtcTicks < UtcTicks ) {
                return 1;
            }

            if( other.UtcTicks > UtcTicks ) {
                return -1;
            }

            return 0;
        }

        public override int GetHashCode() {
            return UtcTicks.GetHashCode();
        }

        public override bool Equals( object obj ) {
            // Null or any boxed non-Timestamp returns false.
            return obj != null && obj is Timestamp && Equals( (Timestamp)obj );
        }

        public bool Equals( Timestamp other ) {
            return other.UtcTicks == UtcTicks;
        }

        public static bool operator ==( Timestamp leftHandSide, Timestamp rightHandSide ) {
            return leftHandSide.Equals( rightHandSide );
        }

        public static bool operator !=( Timestamp leftHandSide, Timestamp rightHandSide ) {
            return !( leftHandSide == rightHandSide );
        }

        public static bool operator <( Timestamp leftHandSide, Timestamp rightHandSide ) {
            return 0 > leftHandSide.CompareTo( rightHandSide );
        }

        public static bool operator >( Timestamp leftHandSide, Timestamp rightHandSide ) {
            return 0 < leftHandSide.CompareTo( rightHandSide );
        }

        public static bool operator <=( Timestamp leftHandSide, Timestamp rightHandSide ) {
            return 0 >= leftHandSide.CompareTo( rightHandSide );
        }

        public static bool operator >=( Timestamp leftHandSide, Timestamp rightHandSide ) {
            return 0 <= leftHandSide.CompareTo( rightHandSide );
        }

        #endregion

        #region Constructors
        /// <summary>
        /// 10:00 at +02:00 and 08:00 at +00:00 on the same day give equal UtcTicks, and so equal
        /// Timestamps.
        /// </summary>
        public Timestamp(DateTimeOffset dateTimeOffset)
            : this(dateTimeOffset.UtcTicks) {
        }

        /// <summary>
        /// Any long is accepted. Values outside the DateTime tick range make ToDateTime and
        /// ToDateTimeOffset throw.
        /// </summary>
        public Timestamp(long utcTicks)
            : this() {
            UtcTicks = utcTicks;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Timestamp"/> structure using the specified year, month, day, and offset from 
        /// Coordinated Universal Time (UTC).
        /// </summary>
        public Timestamp(int year, int month, int day, TimeSpan offset)
            : this(new DateTimeOffset(year, month, day, 0, 0, 0, offset)) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Timestamp"/> structure using the specified year, month, day, hour, minute, second, and 
        /// offset.
        /// </summary>
        public Timestamp(int year, int month, int day, int hour, int minute, int second, TimeSpan offset)
            : this(new DateTimeOffset(year, month, day, hour, minute, second, offset)) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Timestamp"/> structure using the specified year, month, day, hour, minute, second, 
        /// millisecond, and offset.
        /// </summary>
        public Timestamp(int year, int month, int day, int hour, int minute, int second, int millisecond, TimeSpan offset)
            : this(new DateTimeOffset(year, month, day, hour, minute, second, millisecond, offset)) {
        }

        public Timestamp(string dateTimeOffsetValue)
            : this()
        {
            // Parsing uses the current culture and throws FormatException on bad input. Text
            // without an offset is read as local time before conversion to UTC.
            DateTimeOffset dateTimeOffset = DateTimeOffset.Parse(dateTimeOffsetValue);
            UtcTicks = dateTimeOffset.UtcTicks;
        }

        #endregion

        #region Static Props

        /// <summary>
        /// Gets a Timestamp object that is set to the current date and time on this computer.
        /// </summary>
        public static Timestamp Now {
            // Local time is converted to UTC ticks, so this is the same instant as
            // DateTimeOffset.UtcNow.
            get { return new Timestamp(DateTimeOffset.Now); }
        }

        /// <summary>
        /// Represents the smallest possible value of <see cref="Timestamp"/>. This field is read-only.
        /// </summary>
        public static Timestamp MinValue {
            // UtcTicks is 0 here.
            get { return new Timestamp(DateTimeOffset.MinValue); }
        }

        /// <summary>
        /// Represents the largest possible value of <see cref="Timestamp"/>. This field is read-only.
        /// </summary>
        public static Timestamp MaxValue {
            get { return new Timestamp(DateTimeOffset.MaxValue); }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Gets a <see cref="DateTimeOffset"/> that represents Coordinated Universal Time (UTC).
        /// </summary>
        /// <returns>A <see cref="DateTimeOffset"/> with a zero offset.</returns>
        public DateTimeOffset ToDateTimeOffset() {
            // The offset is always zero; the original offset cannot be recovered.
            return new DateTimeOffset(UtcTicks, TimeSpan.Zero);
        }

        /// <summary>
        /// Converts to a <see cref="DateTime"/> that represents Coordinated Universal Time (UTC).
        /// </summary>
        /// <returns>A <see cref="DateTime"/> with <see cref="DateTime.Kind"/> set to <see cref="DateTimeKind.Utc"/>.</returns>
        public DateTime ToDateTime() {
            return new DateTime(UtcTicks, DateTimeKind.Utc);
        }

        /// <summary>
        /// Returns a value which indicates whether this <see cref="Timestamp"/> is <b>between</b> (inclusive) the specified timestamps.
        /// </summary>
        /// <param name="lower">The lower bound (inclusive)</param>
        /// <param name="upper">The upper bound (inclusive)</param>
        /// <returns><b>true</b> if this timestamp is >= <paramref name="lower"/> and <= <paramref name="upper"/></returns>
        public bool Between(Timestamp lower, Timestamp upper) {
            // Both bounds are inclusive. When lower is after upper the result is always false.
            return this >= lower && this <= upper;
        }

        public static Timestamp Min( params Timestamp[] args ) {
            if( args == null ) {
                throw new ArgumentNullException( "args" );
            }

            if( args.Length == 0 ) {
                throw new ArgumentException( "You must supply at least one Timestamp value" );
            }

            // Seeded with MaxValue and replaced only on a strictly smaller item. Ties keep the
            // first one, and a single argument is returned as is.
            Timestamp min = Timestamp.MaxValue;

            foreach( var item in args ) {
                if( item < min ) {
                    min = item;
                }
            }

            return min;
        }

        public static Timestamp Max( params Timestamp[] args ) {
            if( args == null ) {
                throw new ArgumentNullException( "args" );
            }

            if( args.Length == 0 ) {
                throw new ArgumentException( "You must supply at least one Timestamp value" );
            }

            // Seeded with MinValue and replaced only on a strictly larger item, so ties keep the
            // first one.
            Timestamp max = Timestamp.MinValue;

            foreach( var item in args ) {
                if( item > max ) {
                    max = item;
                }
            }

            return max;
        }

        #endregion

        #region Overridden Object Methods

        public override string ToString() {
            // Formatted with the current culture, and always shows a +00:00 offset.
            return ToDateTimeOffset().ToString();
        }

        #endregion
    }
}
