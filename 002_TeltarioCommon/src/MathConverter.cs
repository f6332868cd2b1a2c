/*
 * WPF converter that applies one arithmetic operation, chosen by Operation, to two operands and
 * returns the result. A single binding uses the bound value and the converter parameter; a
 * multi-binding of one value does the same, and one of two values uses the second bound value and
 * ignores the parameter. Both paths meet in DoConvert, which returns Binding.DoNothing for missing
 * inputs, wrong types or unsupported operations.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Teltario.Common
{
    public class MathConverter : IValueConverter, IMultiValueConverter
    {
        #region Operation 属性

        public MathOperation Operation { get; set; }
        #endregion

        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DoConvert(value, parameter, Operation);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Results are not mapped back, so writing back throws.
            throw new InvalidProgramException();
        }

        #endregion

        #region IMultiValueConverter 成员

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
                return Binding.DoNothing;

            // Any other count, such as zero or three values, leaves the target unchanged.
            if (values.Length == 1)
                return DoConvert(values[0], parameter, Operation);
            if (values.Length == 2)
                return DoConvert(values[0], values[1], Operation);

            return Binding.DoNothing;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new InvalidProgramException();
        }
        #endregion

        static object DoConvert(object value1, object value2, MathOperation operation)
        {
            // Both operands must be present; an unresolved binding on either side leaves the
            // target unchanged.
            if (value1 == null || value2 == null || value1 == DependencyProperty.UnsetValue ||
                value2 == DependencyProperty.UnsetValue || value1 == DBNull.Value || value2 == DBNull.Value)
                return Binding.DoNothing;
            try
            {
                // A point shifted by a vector supports only Add and Subtract; (1,1) plus (2,3)
                // gives (3,4).
                if (value1 is Point && value2 is Vector)
                {
                    Point p1 = (Point)value1;
                    Vector p2 = (Vector)value2;
                    switch (operation)
                    {
                        case MathOperation.Add:
                            return p1 + p2;
                        case MathOperation.Subtract:
                            return p1 - p2;
                        default:
                            return Binding.DoNothing;
                    }
                }
                else
                {
                    // The first operand must be a boxed double: an int or a string fails the
                    // unboxing and the catch returns DoNothing.
                    double p1 = (double)value1;
                    double p2 = 0.0;

                    // A ConverterParameter from XAML arrives as a string and is parsed with the
                    // invariant culture, as XAML writes it; value 100, parameter "2" and Divide give 50.
                    if (value2 is string)
                        p2 = double.Parse((string)value2, CultureInfo.InvariantCulture);
                    else
                        p2 = (double)value2;

                    // Multiply and Divide exist only for numbers, not for a point and a vector.
                    switch (operation)
                    {
                        case MathOperation.Add:
                            return p1 + p2;
                        case MathOperation.Divide:
                            // Dividing by zero does not throw for doubles; it yields infinity or
                            // NaN, which is returned.
                            return p1 / p2;
                        case MathOperation.Multiply:
                            return p1 * p2;
                        case MathOperation.Subtract:
                            return p1 - p2;
                        default:
                            return Binding.DoNothing;
                    }
                }
            }
            catch 
            {
                return Binding.DoNothing;
            }
        }
    }
}
