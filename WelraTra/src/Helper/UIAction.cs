/*
 * Runs actions on the thread of the current WPF application's dispatcher, either waiting for them
 * or only queuing them. Invoke and BeginInvoke marshal the action only when an Application exists
 * and the calling thread lacks access to it. Otherwise the action runs inline on the caller's
 * thread. The generic overloads capture the parameter in a closure and take the same path.
 */
namespace WelraTra.Helper {
  using System;
  using System.Diagnostics;
  using System.Windows;
  using System.Windows.Threading;

  public static class UIAction {
    public static void Invoke<T>(Action<T> action, T parameter) {
      Invoke(() => action(parameter));
    }

    public static void Invoke(Action action) {
      var dispatchObject = Application.Current;

      if (dispatchObject != null && !dispatchObject.CheckAccess() && dispatchObject.Dispatcher != null) {
        InvokeSync(action);
      }
      else {
        action();
      }
    }

    private static void InvokeSync(Action action) {
      Exception exceptionThrown = null;

      var wrappedAction = new Action(
       () => {
         try {
           action();
         }
         catch (Exception ex) {
           exceptionThrown = ex;
         }
       });

      Application.Current.Dispatcher.Invoke(wrappedAction);

      if (exceptionThrown != null) {
        // The exception was caught on the dispatcher thread and is rethrown here on the calling
        // thread, because Dispatcher.Invoke has already waited for the action to finish.
        throw exceptionThrown;
      }
    }

    public static void BeginInvoke<T>(Action<T> action, T parameter) {
      BeginInvoke(() => action(parameter));
    }

    public static void BeginInvoke(Action action) {
      var dispatchObject = Application.Current;

      if (dispatchObject != null && !dispatchObject.CheckAccess() && dispatchObject.Dispatcher != null) {
        InvokeAsync(action);
      }
      else {
        // This inline run lets exceptions reach the caller directly, which does not happen on the
        // queued path.
        action();
      }
    }

    private static void InvokeAsync(Action action) {
      Exception exceptionThrown = null;

      var wrappedAction = new Action(
       () => {
         try {
           action();
         }
         catch (Exception ex) {
           exceptionThrown = ex;
           Trace.TraceError("UIAction.BeginInvoke: the queued action failed: " + ex.Message);
         }
       });

      Application.Current.Dispatcher.BeginInvoke(wrappedAction);

      // BeginInvoke returns before the action runs, so this check almost always sees null;
      // exceptions from the action are traced on the dispatcher thread instead.
      if (exceptionThrown != null) {
        throw exceptionThrown;
      }
    }
  }
}
