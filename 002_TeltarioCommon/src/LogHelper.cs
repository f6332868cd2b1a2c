/*
 * Thin wrapper forwarding info, error and warning messages to a log4net logger; the internal
 * constructor means instances come from this assembly, such as from LogFactory.
 */
using log4net;

namespace Teltario.Common
{
    public class LogHelper
    {
        internal LogHelper(ILog log)
        {
            Log = log;
        }

        protected ILog Log { get; private set; }

        public void Info(object message)
        {
            Log.Info(message);
        }

        public void Error(object message)
        {
            Log.Error(message);
        }

        public void Warn(object message)
        {
            Log.Warn(message);
        }
    }
}
