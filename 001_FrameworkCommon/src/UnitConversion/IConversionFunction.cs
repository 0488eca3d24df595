namespace Framework.Common.UnitConversion
{
    /// <summary>
    /// Implementers of this interface can perform unit conversions on values.
    /// </summary>
    public interface IConversionFunction
    {
        /// <summary>Converts an input value using the unit conversion (multiplier and offset).</summary>
        /// <param name="inputValue">
        /// The input value (measured in the input unit of the converter).
        /// </param>
        /// <returns>
        /// the value in the output unit
        /// </returns>
        double Convert(double inputValue);

        /// <summary>Create a new conversion for performing this conversion and then the one provided (ie. composition of functions).</summary>
        /// <param name="inner">The conversion to be performed after this conversion.</param>
        IConversionFunction ComposeWith(IConversionFunction inner);
    }
}
