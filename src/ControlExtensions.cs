using System;
using System.Windows.Forms;

namespace SmartMixDirector
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Runs the action on the control's UI thread: through Invoke when called from another
        /// thread, directly otherwise.
        /// </summary>
        public static void SetPropertyThreadSafe<T>(this T control, Action<T> action) where T : Control
        {
            if (control.InvokeRequired) control.Invoke(new Action(() => action(control)));
            else action(control);
        }
    }
}
