/*
 * WPF value converter that maps a bound value to TrueValue when the converter parameter, read as a
 * list, contains it, and to FalseValue otherwise; subclasses fix the two results.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Teltario.Common
{
    public class ContainsConverter<T> : IValueConverter
    {
        public ContainsConverter(T trueValue, T falseValue)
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

            // A parameter that is null or not an IList leaves list null, so Contains throws and
            // the catch returns DoNothing, leaving the target unchanged.
            try
            {
                System.Collections.IList list = parameter as System.Collections.IList;
                if (list.Contains(value))
                    return TrueValue;
                else
                    return FalseValue;
            }
            catch
            {
                return Binding.DoNothing;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; writing back throws.
            throw new InvalidProgramException();
        }

        #endregion
    }
}
