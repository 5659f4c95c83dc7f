/*
 * Process and thread helpers: they check and kill processes by id, run an action on a background
 * thread with a bounded wait, or run it on a Nito AsyncContext until it completes.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace MelteBex.Components.Messaging.v202601.Contracts
{
    public static class ThreadingExtensions
    {
        public static bool IsProcessDead(this int processId)
        {
            // Zero or negative ids count as dead, as does any failure to look the process up.
            if (processId <= 0)
                return true;

            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    return process.HasExited;
                }
            }
            catch
            {
                return true;
            }
        }

        public static void KillProcess(this int processId)
        {
            if (processId <= 0)
                return;

            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    process.Kill();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Waits at most Constants.MessageTimeout (10 seconds) and drops any exception.
        /// </summary>
        public static void RunInThreadAndJoin(this Action action)
        {
            action.RunInThreadAndJoin(Constants.MessageTimeout, exc => { });
        }

        public static void RunInThreadAndJoin(this Action action, TimeSpan timeOut, Action<Exception> exceptionHandling)
        {
            var thrd = new Thread(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception exc)
                    {
                        exceptionHandling?.Invoke(exc);
                    }
                })
            {
                IsBackground = true
            };

            thrd.Start();
            // On timeout the caller goes on while the thread keeps running; because it is a
            // background thread, it does not keep the process alive.
            thrd.Join(timeOut);
        }

        public static void RunOnAsyncContext(this Action action, Action<Exception> exceptionHandling)
        {
            try
            {
                // Blocks until the action, and any async work it started on the context, has
                // finished; exceptions it raises end up here in the handler.
                Nito.AsyncEx.AsyncContext.Run(action);
            }
            catch (Exception ex)
            {
                exceptionHandling?.Invoke(ex);
            }
        }
    }
}
