/*
 * Sends an action to the first open form's UI thread.
 */
using System;
using System.Windows.Forms;

namespace Common
{
    public static class ThreadUtils
    {
        /// <summary>
        /// 在主窗口的线程上执行；没有主窗口时直接执行。
        /// </summary>
        public static void runOnMainThread(Action action)
        {
            var form = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            // BeginInvoke queues the action without waiting for it. With no form, or no handle
            // yet, or when already on the UI thread, the action runs at once on the caller's
            // thread.
            if (form != null && form.IsHandleCreated && form.InvokeRequired) form.BeginInvoke(action);
            else action();
        }
    }
}
