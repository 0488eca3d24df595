namespace Framework.Common.UnitConversion
{
    public class ComposedConversion : IConversionFunction
    {
        private readonly IConversionFunction _inner;
        private readonly IConversionFunction _outer;

        public ComposedConversion(IConversionFunction outer, IConversionFunction inner)
        {
            _inner = inner;
            _outer = outer;
        }

        public double Convert(double inputValue)
        {
            // Order matters: inner runs first and outer is applied to its result, so the value is
            // outer(inner(x)).
            return _outer.Convert(_inner.Convert(inputValue));
        }

        /// <summary>
        /// Returns a function that first converts using inner, and then converts using outer.
        /// </summary>
        /// <param name="inner">The inner conversion function</param>
        /// <returns>The conversion function.  May be a new function.  Could also return an existing
        /// conversion as an optimization if one can be found.</returns>
        public IConversionFunction ComposeWith(IConversionFunction inner)
        {
            // Rebuilding from the inside out lets the parts merge. If _inner is linear and the new
            // inner is linear, they fold into one LinearConversion. The result applies inner, then
            // _inner, then _outer.
            return _outer.ComposeWith(_inner.ComposeWith(inner));
        }
    }
}
