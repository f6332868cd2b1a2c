/*
 * Creates a LogHelper wrapping the log4net logger named after the given type.
 */
using log4net;

namespace Teltario.Common
{
    public class LogFactory
    {
        public static LogHelper GetLogger(System.Type type)
        {
            return new LogHelper(LogManager.GetLogger(type));
        }
    }
}
