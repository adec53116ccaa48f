/*
 * Avalonia converters that multiply sizes by a factor. The factor is parsed from the converter
 * parameter with invariant culture and is 1 when no parameter is given.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace Zaltaria.Prodigi.ProdigiCommon.Utils.Converters
{
    /// <summary>
    /// Scales a size (a number) by the factor given as parameter.
    /// </summary>
    public sealed class SizeConverter : IValueConverter
    {
        /// <summary>
        /// For value 12 and parameter "1.5", the result is 12 × 1.5 = 18. A null value converts to
        /// 0.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            System.Convert.ToDouble(value, CultureInfo.InvariantCulture) * Factor(parameter);

        /// <summary>
        /// Reverses Convert: value 18 with parameter "1.5" gives 12.
        /// </summary>
        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            System.Convert.ToDouble(value, CultureInfo.InvariantCulture) / Factor(parameter);

        internal static double Factor(object? parameter) =>
            parameter is null ? 1d : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Scales a bound size by a bound factor (first value times second).
    /// </summary>
    public sealed class BindingSizeConverter : IMultiValueConverter
    {
        public object? Convert(System.Collections.Generic.IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            // Starts at 1 and multiplies in each IConvertible value, skipping the rest. For values
            // 10 and 2 with no parameter, the result is 20; an empty list gives just the factor.
            double result = 1d;
            foreach (object? value in values)
            {
                if (value is IConvertible)
                {
                    result *= System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
            }
            return result * SizeConverter.Factor(parameter);
        }
    }
}
