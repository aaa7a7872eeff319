/*
 * Lets several running program instances coordinate through one named shared memory block: an
 * 8-byte header holding the last change action and the index of the instance that made it, then
 * one 128-byte slot per instance index. InitInstanceIndex has to run first; it claims an index by
 * owning a named mutex, marks that slot enabled and starts a background listener waiting on the
 * index's named event. Each Notify method rewrites the caller's own slot and the header under a
 * named lock mutex, then sets the events of the other indexes. Their listeners read all slots and
 * raise the event matching the header's action. CloseDownInstance stops the listener and gives the
 * index mutex back.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Threading;
using Branelor.DeviceTools;
using Branelor.Tools;

namespace GalteLio.IPC
{
    /// <summary>
    /// Gives each running program instance its index and keeps the shared memory through which
    /// the instances tell each other which data acquisition device they hold and how their
    /// acquisition runs. An instance owns its index by a named mutex and is told of changes by a
    /// named event, which a thread of its own waits for.
    /// </summary>
    public class ProgramInstanceHandler
    {
        private const int HeaderSize = 8;
        /// <summary>
        /// Slot layout: byte 0 enabled, byte 1 acquisition started, 2 vendor ID, 4 product ID, 8
        /// virtual device, 16 sample rate as a 16-byte decimal, 32 serial length, 36 serial as
        /// UTF-16 chars; 40 chars end at byte 116, inside the 128.
        /// </summary>
        private const int SlotSize = 128;
        private const int MaxSerialLength = 40;

        private readonly int maxInstanceCount;
        private readonly string baseName;
        private readonly MemoryMappedFile memory;
        private readonly MemoryMappedViewAccessor accessor;
        private readonly Mutex memoryLock;
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        private Mutex instanceMutex;
        private EventWaitHandle changedEvent;
        private Thread listener;

        public ProgramInstanceHandler(int maxInstanceCount, string productName)
        {
            // The count is clamped to at least 1; with 4 instances the mapping is 8 + 4 * 128 =
            // 520 bytes.
            this.maxInstanceCount = Math.Max(1, maxInstanceCount);
            // Backslashes are replaced because Windows kernel object names treat a backslash as a
            // namespace separator, as in Global\.
            baseName = productName.Replace('\\', '_');
            memory = MemoryMappedFile.CreateOrOpen(baseName + "_SharedMemory", HeaderSize + SlotSize * this.maxInstanceCount);
            accessor = memory.CreateViewAccessor();
            memoryLock = new Mutex(false, baseName + "_SharedMemoryLock");
        }

        public event Action<SharedMemoryEventArgs> EvtDeviceChanged;

        public event Action<SharedMemoryEventArgs> EvtSampleRateChanged;

        public event Action<SharedMemoryEventArgs> EvtDataAcquisitionRunningChanged;

        public event Action<SharedMemoryEventArgs> EvtW2100HeadstageSelectedChanged;

        public event Action<SharedMemoryEventArgs> EvtW2100AudioSettingsChanged;

        /// <summary>
        /// Takes the lowest index that no running instance holds; fails when all are taken.
        /// </summary>
        public ResultTuple InitInstanceIndex(ref int instanceIndex)
        {
            for (int i = 0; i < maxInstanceCount; i++)
            {
                // Each index has its own named mutex, and WaitOne(0) only probes it without
                // blocking, so the loop settles on the lowest free index.
                var mutex = new Mutex(false, baseName + "_Instance" + i);
                bool owned;
                try
                {
                    // A Mutex is owned by the calling thread, so CloseDownInstance has to run on
                    // the thread that called this method for ReleaseMutex to succeed.
                    owned = mutex.WaitOne(0);
                }
                catch (AbandonedMutexException)
                {
                    // The instance that held the index ended without releasing it.
                    owned = true;
                }

                if (owned)
                {
                    instanceMutex = mutex;
                    instanceIndex = i;
                    int index = i;
                    // The new slot overwrites whatever an earlier holder of this index left
                    // behind.
                    Locked(() => WriteSlot(index, new SharedMemoryInfo { Enabled = true }));
                    // The auto-reset event is named by index so the others can signal it; several
                    // Sets before the listener wakes collapse into one wake-up, and the header
                    // then holds only the latest action.
                    changedEvent = new EventWaitHandle(false, EventResetMode.AutoReset, EventName(i));
                    listener = new Thread(Listen) { IsBackground = true, Name = "SharedMemoryListener" };
                    listener.Start();
                    return ResultTuple.CreateOkTuple();
                }

                // The index is held by a running instance, so the handle is dropped and the next
                // index is tried.
                mutex.Dispose();
            }

            return ResultTuple.CreateFailTuple(string.Format("The maximum number of {0} program instances is running already.", maxInstanceCount));
        }

        /// <summary>
        /// Frees the device of the instance for the others and gives its index up.
        /// </summary>
        public void CloseDownInstance(int instanceIndex)
        {
            // Closing marks the device as free (Enabled true) and acquisition as stopped, and
            // announces this as DeviceRemove.
            Notify(instanceIndex, EnSharedMemoryChangedAction.DeviceRemove, info =>
            {
                info.Enabled = true;
                info.IsDataAcquisitionStarted = false;
            });
            stopEvent.Set();
            // The listener ends once stopEvent is set; the join waits at most one second.
            listener?.Join(1000);
            changedEvent?.Dispose();
            if (instanceMutex != null)
            {
                instanceMutex.ReleaseMutex();
                instanceMutex.Dispose();
                instanceMutex = null;
            }
        }

        /// <summary>
        /// enabled is false when the instance takes the device, true when it lets it go.
        /// </summary>
        public void NotifyDeviceEnabledChange(int instanceIndex, DeviceID deviceID, bool enabled)
        {
            // Enabled true means the device is let go, so it maps to DeviceRemove; false maps to
            // DeviceAdd. A null deviceID keeps the device already in the slot.
            Notify(instanceIndex, enabled ? EnSharedMemoryChangedAction.DeviceRemove : EnSharedMemoryChangedAction.DeviceAdd, info =>
            {
                if (deviceID != null)
                {
                    info.DeviceInfoPartial = deviceID;
                }
                info.Enabled = enabled;
            });
        }

        public void NotifySampleRateChanged(int instanceIndex, decimal sampleRate)
        {
            Notify(instanceIndex, EnSharedMemoryChangedAction.SampleRateChange, info => info.SampleRate = sampleRate);
        }

        public void NotifyDataAcquisitionRunningChanged(int instanceIndex, bool running)
        {
            Notify(instanceIndex, EnSharedMemoryChangedAction.DataAcquisitionRunningChange, info => info.IsDataAcquisitionStarted = running);
        }

        public void NotifyW2100HeadstageSelectedChanged(int instanceIndex)
        {
            // The slot is rewritten unchanged; only the header action and the wake-up reach the
            // others.
            Notify(instanceIndex, EnSharedMemoryChangedAction.W2100HeadstageSelectedChange, info => { });
        }

        public void NotifyW2100AudioSettingsChanged(int instanceIndex)
        {
            Notify(instanceIndex, EnSharedMemoryChangedAction.W2100AudioSettingsChange, info => { });
        }

        public SharedMemoryInfo[] GetSharedMemoryInfos()
        {
            SharedMemoryInfo[] infos = null;
            Locked(() => infos = ReadAll());
            return infos;
        }

        /// <summary>
        /// Runs the action on the shared memory as it is now.
        /// </summary>
        public void HandleActionOnSharedMem(Action<SharedMemoryEventArgs> action)
        {
            // Index -1 and NoActionRequired mark args that no instance's change caused.
            action(new SharedMemoryEventArgs(GetSharedMemoryInfos(), EnSharedMemoryChangedAction.NoActionRequired, -1));
        }

        private void Notify(int instanceIndex, EnSharedMemoryChangedAction action, Action<SharedMemoryInfo> change)
        {
            // Reading, changing and writing the slot and the header all happen under the lock, so
            // another instance's write can't fall between these steps.
            Locked(() =>
            {
                SharedMemoryInfo info = ReadSlot(instanceIndex);
                change(info);
                WriteSlot(instanceIndex, info);
                accessor.Write(0, (int)action);
                accessor.Write(4, instanceIndex);
            });

            // The events are set after the lock is released, so the woken listeners can take it.
            // For an index with no running instance the constructor creates a fresh event, which
            // goes away again when disposed.
            for (int i = 0; i < maxInstanceCount; i++)
            {
                if (i != instanceIndex)
                {
                    using (var other = new EventWaitHandle(false, EventResetMode.AutoReset, EventName(i)))
                    {
                        other.Set();
                    }
                }
            }
        }

        private void Listen()
        {
            var handles = new WaitHandle[] { stopEvent, changedEvent };
            // WaitAny returns 0 for stopEvent, which ends the loop; 1 means another instance
            // signalled a change.
            while (WaitHandle.WaitAny(handles) == 1)
            {
                SharedMemoryEventArgs args = null;
                // The header is read at wake time, so if a later Notify has run in between, its
                // action is the one dispatched. Subscribers are called on this listener thread,
                // outside the lock.
                Locked(() => args = new SharedMemoryEventArgs(ReadAll(), (EnSharedMemoryChangedAction)accessor.ReadInt32(0), accessor.ReadInt32(4)));
                switch (args.Action)
                {
                    case EnSharedMemoryChangedAction.DeviceAdd:
                    case EnSharedMemoryChangedAction.DeviceRemove:
                        EvtDeviceChanged?.Invoke(args);
                        break;
                    case EnSharedMemoryChangedAction.SampleRateChange:
                        EvtSampleRateChanged?.Invoke(args);
                        break;
                    case EnSharedMemoryChangedAction.DataAcquisitionRunningChange:
                        EvtDataAcquisitionRunningChanged?.Invoke(args);
                        break;
                    case EnSharedMemoryChangedAction.W2100HeadstageSelectedChange:
                        EvtW2100HeadstageSelectedChanged?.Invoke(args);
                        break;
                    case EnSharedMemoryChangedAction.W2100AudioSettingsChange:
                        EvtW2100AudioSettingsChanged?.Invoke(args);
                        break;
                }
            }
        }

        private void Locked(Action action)
        {
            try
            {
                // When the previous owner ended while holding the lock, WaitOne throws
                // AbandonedMutexException but still hands ownership over, so the release in
                // finally is still correct.
                memoryLock.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // Another instance ended while it held the lock; the lock is ours now.
            }

            try
            {
                action();
            }
            finally
            {
                memoryLock.ReleaseMutex();
            }
        }

        private SharedMemoryInfo[] ReadAll()
        {
            var infos = new SharedMemoryInfo[maxInstanceCount];
            for (int i = 0; i < maxInstanceCount; i++)
            {
                infos[i] = ReadSlot(i);
            }
            return infos;
        }

        private SharedMemoryInfo ReadSlot(int index)
        {
            // For example index 2 starts at 8 + 2 * 128 = 264.
            long offset = HeaderSize + (long)index * SlotSize;
            // The stored length is clamped to 0..40, so a zeroed slot gives an empty serial and a
            // bad length can't read past the serial area.
            var serial = new char[Math.Min(Math.Max(accessor.ReadInt32(offset + 32), 0), MaxSerialLength)];
            for (int c = 0; c < serial.Length; c++)
            {
                serial[c] = accessor.ReadChar(offset + 36 + c * 2);
            }

            var device = new DeviceID
            {
                VendorID = accessor.ReadUInt16(offset + 2),
                ProductID = accessor.ReadUInt16(offset + 4),
                SerialNumber = new string(serial),
            };
            device.PropDeviceConfig.VirtualDevice = accessor.ReadInt32(offset + 8);
            return new SharedMemoryInfo
            {
                Enabled = accessor.ReadByte(offset) != 0,
                IsDataAcquisitionStarted = accessor.ReadByte(offset + 1) != 0,
                SampleRate = accessor.ReadDecimal(offset + 16),
                DeviceInfoPartial = device,
            };
        }

        private void WriteSlot(int index, SharedMemoryInfo info)
        {
            long offset = HeaderSize + (long)index * SlotSize;
            // A null serial is stored as empty, and serials longer than 40 chars are cut, so they
            // read back shortened.
            string serial = info.DeviceInfoPartial.SerialNumber ?? string.Empty;
            serial = serial.Length > MaxSerialLength ? serial.Substring(0, MaxSerialLength) : serial;
            accessor.Write(offset, (byte)(info.Enabled ? 1 : 0));
            accessor.Write(offset + 1, (byte)(info.IsDataAcquisitionStarted ? 1 : 0));
            accessor.Write(offset + 2, info.DeviceInfoPartial.VendorID);
            accessor.Write(offset + 4, info.DeviceInfoPartial.ProductID);
            accessor.Write(offset + 8, info.DeviceInfoPartial.GetDeviceConfigVirtualDevice());
            accessor.Write(offset + 16, info.SampleRate);
            accessor.Write(offset + 32, serial.Length);
            for (int c = 0; c < serial.Length; c++)
            {
                accessor.Write(offset + 36 + c * 2, serial[c]);
            }
        }

        private string EventName(int instanceIndex)
        {
            return baseName + "_Changed" + instanceIndex;
        }
    }
}
