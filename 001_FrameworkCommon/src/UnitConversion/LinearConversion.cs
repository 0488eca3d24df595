/*
 * Implements conversions of the form y = x * multiplier + offset. Composing one with another plain
 * LinearConversion folds both into a single new linear function; any other inner function is
 * wrapped in a ComposedConversion.
 */
namespace Framework.Common.UnitConversion
{
    public class LinearConversion : IConversionFunction
    {
        private readonly double _multiplier;
        private readonly double _offset;

        public LinearConversion(double multiplier, double offset)
        {
            _multiplier = multiplier;
            _offset = offset;
        }

        public double Convert(double inputValue)
        {
            return inputValue * _multiplier + _offset;
        }

        public IConversionFunction ComposeWith(IConversionFunction inner)
        {
            // A null inner function yields null, not an exception.
            if (inner == null)
            {
                return null;
            }
            // The exact-type test sends subclasses of LinearConversion down the generic
            // composition path.
            if (inner.GetType() == typeof(LinearConversion))
            {
                // perform an optimized composition
                LinearConversion innerLinear = (LinearConversion)inner;
                // outer(inner(x)) = m1*(m2*x + o2) + o1, so with outer 2x+3 and inner 5x+1 the
                // result is 10x + (2*1+3) = 10x+5.
                return new LinearConversion(_multiplier * innerLinear._multiplier,
                                                    _multiplier * innerLinear._offset + _offset);
            }
            else
            {
                // We don't know how to perform an optimized composition, so return a generic one
                return new ComposedConversion(this, inner);
            }
        }
    }
}
