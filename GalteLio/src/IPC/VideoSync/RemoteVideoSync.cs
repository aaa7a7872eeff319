using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GalteLio.InstrumentManagement;
using GalteLio.IPC.VideoSync;
using Branelor.ProcessCommunication;
using Branelor.ProcessCommunication.Pipes;
using Branelor.VideoControl.Sync;

namespace GalteLio.IPC.VideoSync
{
  /// <summary>
  ///   Handles a client communication for gaining access to video signals
  /// </summary>
  public class RemoteVideoSync : IDisposable
  {

    #region Enums
    public enum enState
    {
      Connected,
      Disconnected,
    }
    #endregion
    #region Private Members
    private InstrumentControl instrumentControl;
    private int retryCount;
    private bool disposed;
    private volatile bool enabled;

    #endregion
    public class ErrorEventArgs : EventArgs
    {
      public ErrorEventArgs(string message)
      {
        Message = message;
      }

      public string Message { get; set; }
    }

    public class StateEventArgs : EventArgs
    {
      public StateEventArgs(enState state)
      {
        State = state;
      }

      public enState State { get; }
    }

    #region Public EventHandling Methods and Events
    /// <summary>
    ///   Is called in case of a CommunicationLog error.
    /// </summary>
    public event EventHandler<ErrorEventArgs> EvtError;
    /// <summary>
    ///   Is called in case of a CommunicationLog state change.
    /// </summary>
    public event EventHandler<StateEventArgs> EvtState;
    /// <summary>
    ///   Is called in case of the setting the recordings frame rate.
    /// </summary>
    public event EventHandler<VideoCommunicator.FrameRateEventArgs> EvtSetFrameRate;
    /// <summary>
    ///   Is called for setting the number of cameras.
    /// </summary>
    public event EventHandler<VideoCommunicator.NumCameraEventArgs> EvtSetNumCameras;
    /// <summary>
    ///   Is called in case of a sync enabled state change.
    /// </summary>
    public event EventHandler<VideoCommunicator.SyncEnabledEventArgs> EvtSetSyncEnabled;
    #endregion Public EventHandling Methods and Events


    /// <summary>
    ///   Constructor.
    /// </summary>
    public RemoteVideoSync()
    {
      MaxReconnectAttempts = 3;
      Log = new CommunicationLog();
      State = enState.Disconnected;
      KnownHostnames = new ObservableCollection<string>();
      KnownHostnames.Add("Localhost");
      ServerHostName = "Localhost";
    }


    public CommunicationLog Log { get; }



    public VideoCommunicator Communicator { get; private set; }

    public IClientServer Client { get; private set; }

    public enState State { get; private set; }

    public int MaxReconnectAttempts { get; set; }

    public string ServerHostName { get; private set; }

    public ObservableCollection<string> KnownHostnames { get; }
    public void Initialize(InstrumentControl control, System.Collections.Generic.List<string> knownHostNames, string lastVideoServer, int instanceIndex)
    {
      // Handlers are detached before the old client is closed and disposed, so closing it cannot
      // start a reconnect or change state through this instance.
      if (Client != null)
      {
        Client.EvtError -= ClientOnEvtError;
        Client.EvtState -= ClientOnEvtState;
        var isConnected = Client.IsConnected;

        if (isConnected)
        {
          Client.Close(true);
        }
        Client.Dispose();
      }

      // The communicator is created before the PipeClient below, because the client takes it as
      // its message handler.
      SetVideoCommunicator(new VideoCommunicator());
      instrumentControl = control;
      // Hostnames
      foreach (var name in knownHostNames)
      {
        // Host names are compared case-insensitively, so "localhost" from the saved list is not
        // added next to the default "Localhost".
        if (!KnownHostnames.Contains(name, StringComparer.InvariantCultureIgnoreCase))
        {
          KnownHostnames.Add(name);
        }
      }

      // An empty or null last server falls back to the local host.
      if (!string.IsNullOrEmpty(lastVideoServer))
      {
        ServerHostName = lastVideoServer;
      }
      else
      {
        ServerHostName = "Localhost";
      }

      // The display name uses a one-based instance number, so instanceIndex 0 is shown as
      // "Instance 1".
      var pipeClientConfig = new PipeClientConfig("Multi Channel Experimenter (Instance " + (instanceIndex + 1).ToString() + ")",
        PipeNames.VideoControlOutgoing, PipeNames.VideoControlIncoming);


      Client = new PipeClient(Communicator, pipeClientConfig);
      Client.EvtError += ClientOnEvtError;
      Client.EvtState += ClientOnEvtState;
    }

    /// <summary>
    ///   Forwards the sync enabled state and passes it to the recorder.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Communicator_EvtSetSyncEnabled(object sender, VideoCommunicator.SyncEnabledEventArgs e)
    {
      EvtSetSyncEnabled?.Invoke(sender, e);
      // The event is forwarded to subscribers even when there is no recorder; only the recorder
      // update is skipped.
      if (!instrumentControl.HasRecorder())
      {
        return;
      }
      instrumentControl.SetVideoSyncEnabledToRecorder(e.Enabled);
    }
    /// <summary>
    ///   Sets the recordings frame rate.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Communicator_EvtSetFrameRate(object sender, VideoCommunicator.FrameRateEventArgs e)
    {
      EvtSetFrameRate?.Invoke(sender, e);
    }

    /// <summary>
    ///   Sets number of remote sync cameras.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Communicator_EvtSetNumCameras(object sender, VideoCommunicator.NumCameraEventArgs e)
    {
      EvtSetNumCameras?.Invoke(sender, e);
    }
    /// <summary>
    ///   Sets file name
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Communicator_EvtSetFileName(object sender, VideoCommunicator.FileNameEventArgs e)
    {
      // The file name from the video side is applied only if a recorder exists; otherwise it is
      // dropped.
      if (instrumentControl.HasRecorder())
      {
        instrumentControl.OverrideRecorderFileName(true, e.BaseFileName);
      }
    }
    /// <summary>
    ///   Sets video communicator.
    /// </summary>
    /// <param name="videoCommunicator">The new video communicator.</param>
    private void SetVideoCommunicator(VideoCommunicator videoCommunicator)
    {
      // The old communicator's handlers are removed first so a replaced communicator cannot still
      // raise events into this instance.
      if (Communicator != null)
      {
        Communicator.EvtSetNumCameras -= Communicator_EvtSetNumCameras;
        Communicator.EvtSetFileName -= Communicator_EvtSetFileName;
        Communicator.EvtSetFrameRate -= Communicator_EvtSetFrameRate;
        Communicator.EvtSetSyncEnabled -= Communicator_EvtSetSyncEnabled;
        Communicator.EvtRequestIsSyncPossible -= Communicator_EvtRequestSyncPossible;
      }

      Communicator = videoCommunicator;
      Communicator.EvtSetNumCameras += Communicator_EvtSetNumCameras;
      Communicator.EvtSetFileName += Communicator_EvtSetFileName;
      Communicator.EvtSetFrameRate += Communicator_EvtSetFrameRate;
      Communicator.EvtSetSyncEnabled += Communicator_EvtSetSyncEnabled;
      Communicator.EvtRequestIsSyncPossible += Communicator_EvtRequestSyncPossible;
    }

    /// <summary>
    ///   Sends if synchronous operation is possible or not.
    /// </summary>
    /// <param name="send"></param>
    /// <param name="e"></param>
    private void Communicator_EvtRequestSyncPossible(object send, EventArgs e)
    {
      // Sync is reported as possible only when both data acquisition and the recorder are running;
      // either one alone gives false.
      var syncStarted = instrumentControl.IsDataAcquisitionStarted && instrumentControl.IsRecorderStarted;
      Communicator.SyncPossible(syncStarted);
    }

    /// <summary>
    ///   Is called if the Client has an error.
    ///   Try to Connect to Server.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void ClientOnEvtError(object sender, Branelor.ProcessCommunication.ErrorEventArgs e)
    {
      // After Dispose the handlers are detached, but an error already in flight can still arrive;
      // returning here prevents a reconnect on a disposed client.
      if (disposed)
      {
        return;
      }
      WriteToLog("Client error: " + e.Message, LogEntry.enType.Error);

      // Only broken pipe and timeout trigger reconnects. With MaxReconnectAttempts = 3, three
      // further StartClient calls are made before OnError is raised; retryCount resets to 0 only
      // on a successful connection.
      if (e.ErrorCode == enErrorCode.BrokenPipe || e.ErrorCode == enErrorCode.Timeout)
      {
        SetState(enState.Disconnected);
        if (retryCount < MaxReconnectAttempts)
        {
          retryCount++;
          // This runs inside an async void handler, so the caller of the error event does not wait
          // for the reconnect to finish.
          await StartClient(ServerHostName);
        }
        else
        {
          OnError("Connection failed, because of error: " + e.Message);
        }
      }
      else
      {
        // A Closed error only marks the state as disconnected and never retries, so a deliberate
        // close does not reconnect.
        if (e.ErrorCode == enErrorCode.Closed)
        {
          SetState(enState.Disconnected);
        }
      }
    }

    /// <summary>
    ///   Use this method to start the client and establish
    ///   a connection to a server.
    /// </summary>
    /// <param name="hostname"></param>
    /// <returns></returns>
    public async Task StartClient(string hostname)
    {
      if (disposed)
      {
        return;
      }
      WriteToLog("Connecting client to " + hostname + "...", LogEntry.enType.Info);
      ServerHostName = hostname;
      enConnectionResult result;

      try
      {
        // Client.Start returns a task, so StartNew yields a Task<Task<...>>; the double await
        // unwraps both. Any exception from starting or connecting is mapped to an Error result
        // rather than escaping this method.
        result = await await Task.Factory.StartNew(() => Client.Start(hostname));
      }
      catch (Exception)
      {
        result = enConnectionResult.Error;
      }

      HandleConnectionResult(result, hostname);
    }

    /// <summary>
    ///   Handles the connection result and sets the state.
    /// </summary>
    /// <param name="result">the result of the client connection attempt</param>
    /// <param name="hostname"></param>
    private void HandleConnectionResult(enConnectionResult result, string hostname)
    {
      switch (result)
      {
        case enConnectionResult.Connected:
          WriteToLog("Connected successfully to " + Client.ConnectedHostname, type: LogEntry.enType.Ok);
          retryCount = 0;
          SetState(enState.Connected);
          break;
        case enConnectionResult.Cancel:
          WriteToLog("Connection to " + hostname + " cancelled");
          SetState(enState.Disconnected);
          break;
        case enConnectionResult.Error:
          WriteToLog("Error connecting to " + hostname + "!", LogEntry.enType.Error);
          SetState(enState.Disconnected);
          break;
        // Any result value not handled above is treated as a programming error.
        default:
          throw new ArgumentOutOfRangeException(nameof(result), result, null);
      }
    }

    /// <summary>
    ///   Store state and forward state change.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ClientOnEvtState(object sender, Branelor.ProcessCommunication.StateEventArgs e)
    {
      // Every client state other than Connected is collapsed to Disconnected here.
      SetState(e.State == Branelor.ProcessCommunication.enState.Connected ? enState.Connected : enState.Disconnected);

      if (e.State == Branelor.ProcessCommunication.enState.Disconnected)
      {
        // On disconnect, remote sync is turned off, which also restores the recorder's own file
        // naming.
        EnableRemoteSync(false);
      }
    }


    /// <summary>
    ///   Sets state and fires state changed event.
    /// </summary>
    /// <param name="state"></param>
    private void SetState(enState state)
    {
      State = state;
      EvtState?.Invoke(this, new StateEventArgs(state));
    }

    /// <summary>
    ///   Sends text to log window.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="type"></param>
    public void WriteToLog(string message, LogEntry.enType type = LogEntry.enType.Info)
    {
      Action<LogEntry> addEntry = Log.Add;

      // Log entries are added on the UI dispatcher because the log can be bound to the UI and this
      // method is called from pool threads. With no current application, such as during shutdown,
      // the entry is dropped.
      Application.Current?.Dispatcher.Invoke(addEntry, new LogEntry(DateTime.Now, message, type));
    }

    /// <summary>
    ///   Is called on failed connection after 3 attempts..
    /// </summary>
    /// <param name="message"></param>
    private void OnError(string message)
    {
      WriteToLog(message, LogEntry.enType.Error);
      EvtError?.Invoke(this, new ErrorEventArgs(message));
    }

    /// <summary>
    ///   Runs a test on secondary end.
    /// </summary>
    public async Task ExecuteTest()
    {
      WriteToLog("Starting connection test...");
      // The test runs on a pool thread so a slow reply from the video side does not block the
      // caller's thread.
      var result = await Task.Factory.StartNew(Communicator.ExecuteTest);

      if (result.IsOK())
      {
        WriteToLog("Test successful!", LogEntry.enType.Ok);
      }
      else
      {
        WriteToLog("Test failed: " + result.Message, LogEntry.enType.Error);
      }
    }

    /// <summary>
    ///   Enables sending of synchronous operation to video secondary end.
    /// </summary>
    /// <param name="enable"></param>
    public void EnableRemoteSync(bool enable)
    {
      // This field is volatile because SendRecordingStarted may read it on another thread than the
      // one setting it.
      enabled = enable;
      if (!enable && instrumentControl.HasRecorder())
      {
        // Turning sync off releases the file name override so the recorder goes back to its own
        // names.
        instrumentControl.OverrideRecorderFileName(false, null);
      }
    }

    /// <summary>
    ///   Sends synchronous operation event to secondary end.
    /// </summary>
    public void SendRecordingStarted(Guid fileGuid, int instanceIndex)
    {
      // While sync is disabled, recording start events are not sent to the video side.
      if (!enabled)
      {
        return;
      }
      Communicator.RecordingStarted(fileGuid, instanceIndex);
    }

    /// <summary>
    ///   Called when disposed.
    /// </summary>
    public void Dispose()
    {
      if (disposed)
      {
        return;
      }
      // Setting the flag first makes repeated Dispose calls a no-op and stops pending error
      // handlers from reconnecting.
      disposed = true;

      if (Client == null)
      {
        return;
      }

      Client.EvtError -= ClientOnEvtError;
      Client.EvtState -= ClientOnEvtState;
      if (Client.IsConnected)
      {
        // Close(false) is used here, unlike the Close(true) used when reinitializing.
        Client.Close(false);
      }

      Client.Dispose();
    }
  }
}
