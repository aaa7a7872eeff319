using System;
using System.Diagnostics;
using System.Windows;

namespace ExampleUserControls.Utilities
{
    /// <summary>
    /// UIAction class for ControlLib to allow loose coupling between Control and App
    /// Since Control may be used in other apps with non-WPF UI too
    /// </summary>

    public static class UIAction
    {
        public static void Invoke<T>(Action<T> action, T parameter)
        {
            Invoke(() => action(parameter));
        }

        /// <summary>
        /// Runs the action on the WPF UI thread, blocking until it finishes; with no Application it
        /// runs directly on the calling thread.
        /// </summary>
        public static void Invoke(Action action)
        {
            var app = Application.Current;
            if (app != null &&
                !app.CheckAccess() &&
                app.Dispatcher != null)
            {
                SafeInvoke(action);
            }
            else
            {
                action();
            }
        }

        private static void SafeInvoke(Action action)
        {
            Exception exceptionThrown = null;
            Action safeAction = delegate
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        exceptionThrown = e;
                    }
                };

            // Exceptions are caught on the UI thread and thrown again here, so the caller sees the
            // failure, but the original stack trace is lost.
            Application.Current.Dispatcher.Invoke(safeAction);

            if (null != exceptionThrown)
            {
                throw exceptionThrown;
            }
        }

        public static void BeginInvoke<T>(Action<T> action, T parameter)
        {
            BeginInvoke(() => action(parameter));
        }

        /// <summary>
        /// Queues the action on the UI thread without waiting, but runs it at once when already on
        /// that thread.
        /// </summary>
        public static void BeginInvoke(Action action)
        {
            var app = Application.Current;
            if (app != null &&
                !app.CheckAccess() &&
                app.Dispatcher != null)
            {
                SafeBeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        private static void SafeBeginInvoke(Action action)
        {
            Exception exceptionThrown = null;
            Action safeAction = delegate
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    exceptionThrown = e;
                    Trace.TraceError("UIAction.BeginInvoke: the queued action failed: " + e.Message);
                }
            };

            // Returns before the action runs, so the exception check below sees only the state at
            // queueing and normally finds nothing; exceptions from the action are traced on the UI
            // thread.
            Application.Current.Dispatcher.BeginInvoke(safeAction);

            if (null != exceptionThrown)
            {
                throw exceptionThrown;
            }
        }
    }
}
