using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Teltario.Common
{
    /// <summary>
    /// 判断是否为空的转换，只用于单向转换
    /// </summary>
    public class IsNullConverter : IValueConverter
    {
        #region IValueConverter 成员

        /// <summary>
        /// 是否为NULL的判断
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a real null gives true; UnsetValue and DBNull give false, while the other
            // converters skip those values.
            return value == null;
        }
        /// <summary>
        /// 无法反向转换
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writing back leaves the source untouched instead of throwing.
            return Binding.DoNothing;
        }

        #endregion
    }
}
