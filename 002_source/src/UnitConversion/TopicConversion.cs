/*
 * Value equality over three fields: two conversions are equal when TopicId, FromUnitId and
 * ToUnitId all match. Only exact TopicConversion instances can be equal, never subclasses. The ==
 * and != operators handle null on either side.
 */
namespace Framework.Interfaces.UnitConversion
{
    public class TopicConversion
    {
        public long TopicId { get; set; }

        public int FromUnitId { get; set; }

        public int ToUnitId { get; set; }

        public bool Equals(TopicConversion other) => (object)other != null && (other.TopicId == TopicId && other.FromUnitId == FromUnitId && other.ToUnitId == ToUnitId);


        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (obj.GetType() != typeof(TopicConversion)) return false;
            return Equals((TopicConversion)obj);
        }

        /// <summary>
        /// TopicId is cast to int, keeping its low 32 bits, before mixing. For example, TopicId 1,
        /// From 2 and To 3 give ((1*397)^2)*397^3 = 399*397^3 = 158403^3 = 158400.
        /// </summary>
        public override int GetHashCode() => unchecked(((int)TopicId % int.MaxValue * 397) ^ FromUnitId) * 397 ^ ToUnitId;

        public static bool operator ==(TopicConversion left, TopicConversion right)
        {
            if ((object)left != null) return left.Equals(right);
            return (object)right == null;
        }

        public static bool operator !=(TopicConversion left, TopicConversion right) => !(left == right);
    }
}
