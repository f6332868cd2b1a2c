/*
 * WPF converters that turn booleans into TrueValue or FalseValue, passing a single value through
 * or inverting it, or combining several bound values with And or Or in a multi-binding. Operation
 * picks the behavior and must match the binding kind: And and Or work only in multi-bindings, None
 * and Not only in single ones. Missing or non-boolean inputs yield Binding.DoNothing rather than
 * an error, so the target keeps its value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

/* 逻辑操作
 * None：无操作
 * Not：非操作
 * And：与操作
 * Or：或操作
*/
namespace Teltario.Common
{
    /// <summary>
    /// 逻辑操作转换，用于布尔和可见性的值的反转和组合
    /// </summary>
    public class LogicConverter<T> : IValueConverter, IMultiValueConverter
    {
        public LogicConverter(T trueValue, T falseValue)
        {
            // None is the default, passing the boolean through unchanged.
            Operation = LogicOperation.None;

            TrueValue = trueValue;
            FalseValue = falseValue;
        }

        /// <summary>
        /// 逻辑操作类型
        /// </summary>
        public LogicOperation Operation { get; set; }

        /// <summary>
        /// 存放值为True的值，如为true的时候，就返回TrueValue
        /// </summary>
        public T TrueValue { get; set; }

        /// <summary>
        /// 存放值为False的值，如为false的时候，就返回FalseValue
        /// </summary>
        public T FalseValue { get; set; }

        #region IValueConverter 成员
        /// <summary>
        /// 正向转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, unset and DBNull inputs leave the target unchanged rather than mapping to
            // false.
            if (value == null || value == DependencyProperty.UnsetValue || value == DBNull.Value)
                return Binding.DoNothing;
            // A value that is not a boolean fails the cast and the catch returns DoNothing.
            try
            {
                switch (Operation)
                {
                    case LogicOperation.None:
                        return ((Boolean)value) ? TrueValue : FalseValue;
                    case LogicOperation.Not:
                        return !((Boolean)value) ? TrueValue : FalseValue;
                    // And and Or need several values, so a single binding with them does nothing.
                    default:
                        return Binding.DoNothing;
                }
            }
            catch
            {
                return Binding.DoNothing;
            }

        }

        /// <summary>
        /// 多类型正向转换
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Every value is checked before any is cast, so one unresolved binding blocks the
            // whole result.
            foreach (object value in values)
            {
                if (value == null || value == DependencyProperty.UnsetValue || value == DBNull.Value)
                    return Binding.DoNothing;
            }

            try
            {
                switch (Operation)
                {
                    case LogicOperation.And:
                    {
                        bool result = true;
                        foreach (object value in values)
                        {
                            // Evaluation stops at the first false, so later values are never cast:
                            // true, false, "x" gives FalseValue, while an empty array gives
                            // TrueValue.
                            result = result && (Boolean)value;
                            if (!result)
                                return FalseValue;
                        }
                        return TrueValue;
                    }
                    case LogicOperation.Or:
                    {
                        bool result = false;
                        foreach (object value in values)
                        {
                            result = result || (Boolean)value;
                            // Stops at the first true; with no values or all false the result is
                            // FalseValue.
                            if (result)
                                return TrueValue;
                        }
                        return FalseValue;
                    }
                    default:
                        return Binding.DoNothing;
                }
            }
            catch
            {
                return Binding.DoNothing;
            }
        }

        /// <summary>
        /// 反向转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Maps the target value back to a boolean: for the visibility converter with None,
            // Visible gives true and both Collapsed and Hidden give false; Not inverts that, and a
            // value not of type T gives false.
            if (value is T)
            {
                switch (Operation)
                {
                    case LogicOperation.None:
                        return TrueValue.Equals(value);
                    case LogicOperation.Not:
                        return !TrueValue.Equals(value);
                    default:
                        // And and Or have no single boolean to return, so they throw.
                        throw new InvalidProgramException();
                }
            }
            else
                return false;
        }

        /// <summary>
        /// 多类型反向转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // A multi-binding result is not split back into its inputs; writing back throws.
            throw new InvalidProgramException();
        }

        #endregion
    }
}
