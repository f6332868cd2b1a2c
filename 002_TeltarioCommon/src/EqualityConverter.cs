/*
 * WPF converters that map a bound value to TrueValue when it equals the converter parameter and to
 * FalseValue otherwise, and map back by returning the parameter. EqualityParameter lets one
 * binding name separate values to write back for the true and false results.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Teltario.Common
{
    public class EqualityParameter
    {
        public object TrueParameter { get; set; }
        public object FalseParameter { get; set; }
    }

    public class EqualityConverter<T> : IValueConverter
    {
        public EqualityConverter(T trueValue, T falseValue)
        {
            TrueValue = trueValue;
            FalseValue = falseValue;
        }

        public T TrueValue { get; set; }

        public T FalseValue { get; set; }

        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue || value == DBNull.Value)
                return Binding.DoNothing;

            // Equals is the value's own, so types must match: an int 3 does not equal the string
            // "3" that a plain XAML parameter supplies.
            if (parameter is EqualityParameter)
            {
                if (value.Equals((parameter as EqualityParameter).TrueParameter))
                    return TrueValue;
            }
            else
            {
                if (value.Equals(parameter))
                    return TrueValue;
            }

            return FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {


            // Writing back the true result sets the source to the matching parameter; a false
            // result writes FalseParameter only when an EqualityParameter is given, otherwise the
            // source is left alone.
            if (value is T)
            {
                if (TrueValue.Equals(value))
                {
                    if (parameter is EqualityParameter)
                        return (parameter as EqualityParameter).TrueParameter;
                    else
                        return parameter;
                }
                else
                {
                    if (parameter is EqualityParameter)
                        return (parameter as EqualityParameter).FalseParameter;
                    else
                        return Binding.DoNothing;
                }
            }
            else
                return Binding.DoNothing;
        }

        #endregion
    }
}
