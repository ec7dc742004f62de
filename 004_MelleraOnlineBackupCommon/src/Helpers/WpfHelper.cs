/*
 * Runs an action after a delay without blocking the caller: a BackgroundWorker sleeps on a worker
 * thread, then its completed event invokes the action.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using log4net;

namespace Mellera.OnlineBackup.Common.Helpers
{
    public class WpfHelper
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void DelayAction(Action action, TimeSpan delay)
        {
            DelayAction(action, delay.TotalMilliseconds);
        }

        public static void DelayAction(Action action, double delayInMilliseconds)
        {
            var worker = new BackgroundWorker();
            // The cast drops fractions, so 1500.7 ms sleeps 1500 ms.
            worker.DoWork += (s, e) => Thread.Sleep((int)delayInMilliseconds);
            worker.RunWorkerCompleted += (s, e) => action();
            worker.RunWorkerAsync();
        }
    }
}
