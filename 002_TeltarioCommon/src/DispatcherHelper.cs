/*
 * Runs a nested dispatcher loop until a Background-priority callback ends it, so queued work of
 * higher priority, such as input and rendering, is processed before returning.
 */
using System.Windows.Threading;

namespace Teltario.Common
{
    public class DispatcherHelper
    {
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate (object f)
           {
               ((DispatcherFrame)f).Continue = false;

               return null;
           }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
