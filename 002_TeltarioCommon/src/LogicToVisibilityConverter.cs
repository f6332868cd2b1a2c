using System.Windows;

namespace Teltario.Common
{
    /// <summary>
    /// 逻辑转可见性的转换
    /// </summary>
    public class LogicToVisibilityConverter : LogicConverter<Visibility>
    {
        /// <summary>
        /// True maps to Visible and false to Collapsed, or the reverse with Not.
        /// </summary>
        public LogicToVisibilityConverter() : base(Visibility.Visible, Visibility.Collapsed) { }
    }
}
