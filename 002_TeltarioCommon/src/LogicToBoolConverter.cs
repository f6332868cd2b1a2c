using System;

namespace Teltario.Common
{
    /// <summary>
    /// 逻辑转布尔的转换
    /// </summary>
    public class LogicToBoolConverter : LogicConverter<Boolean>
    {
        /// <summary>
        /// Operation defaults to None, so the boolean passes straight through unless Not is set.
        /// </summary>
        public LogicToBoolConverter() : base(true, false) { }
    }
}
