namespace Framework.Common.UnitConversion
{
    // Stand-in for custom conversion algorithms; it squares the input value.
    public class ComplexConversion : IConversionFunction
    {
        public double Convert(double inputValue)
        {
            return inputValue * inputValue;
        }

        /// <summary>
        /// Squaring is not linear, so composing with it always produces a generic
        /// ComposedConversion.
        /// </summary>
        public IConversionFunction ComposeWith(IConversionFunction inner)
        {
            return new ComposedConversion(this, inner);
        }
    }
}
