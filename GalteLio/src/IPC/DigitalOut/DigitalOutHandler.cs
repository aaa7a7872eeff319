using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Threading;
using GalteLio.Parameter;

namespace GalteLio.IPC.DigitalOut
{
    /// <summary>
    /// Shares the digital out setup between the program instances that use the virtual devices of
    /// one device. The first instance to start is the master, whose bits the others take over.
    /// </summary>
    public class DigitalOutHandler
    {
        private const string BaseName = "MultiChannelExperimenterDigitalOut";
        private const int HeaderSize = 16;
        private const int BitInfoSize = 12;
        private const int MaxBitInfos = 64;

        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        private MemoryMappedFile memory;
        private MemoryMappedViewAccessor accessor;
        private Mutex memoryLock;
        private EventWaitHandle changedEvent;
        private int maxInstanceCount;
        private int virtualVirtualDevice;

        public event Action<SharedMemoryForDigtialOutEventArgs> EvtSharedMemoryChanged;

        /// <summary>
        /// Joins the shared setup; without a master yet, this instance becomes it and its bits are
        /// shared.
        /// </summary>
        public void Init(int maxInstanceCount, int virtualVirtualDevice, List<BitInfo> bitInfos)
        {
            this.maxInstanceCount = Math.Max(1, maxInstanceCount);
            this.virtualVirtualDevice = virtualVirtualDevice;
            memory = MemoryMappedFile.CreateOrOpen(BaseName + "_SharedMemory", HeaderSize + BitInfoSize * MaxBitInfos);
            accessor = memory.CreateViewAccessor();
            memoryLock = new Mutex(false, BaseName + "_SharedMemoryLock");
            Locked(() =>
            {
                // The master is stored plus one, so the zeroed memory of a new mapping means none.
                if (accessor.ReadInt32(0) == 0)
                {
                    accessor.Write(0, virtualVirtualDevice + 1);
                    WriteBitInfos(bitInfos);
                }
            });

            changedEvent = new EventWaitHandle(false, EventResetMode.AutoReset, EventName(virtualVirtualDevice));
            new Thread(Listen) { IsBackground = true, Name = "DigitalOutSharedMemoryListener" }.Start();
        }

        public SharedMemoryInfoForDigitalOut GetSharedMemoryInfo()
        {
            SharedMemoryInfoForDigitalOut info = null;
            Locked(() => info = new SharedMemoryInfoForDigitalOut(accessor.ReadInt32(0) - 1, ReadBitInfos()));
            return info;
        }

        /// <summary>
        /// Shares the new bits and tells the other instances.
        /// </summary>
        public void NotifyDigitalOutSelectionChanged(int virtualVirtualDevice, List<BitInfo> bitInfos)
        {
            Locked(() =>
            {
                WriteBitInfos(bitInfos);
                accessor.Write(4, (int)EnSharedMemoryChangedActionForDigitalOut.DigitalOutSelectionChanged);
                accessor.Write(8, virtualVirtualDevice);
            });

            for (int i = 0; i < maxInstanceCount; i++)
            {
                if (i != virtualVirtualDevice)
                {
                    using (var other = new EventWaitHandle(false, EventResetMode.AutoReset, EventName(i)))
                    {
                        other.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the shared setup: stops listening to the other instances and releases the
        /// shared memory.
        /// </summary>
        public void CloseDownInstance()
        {
            stopEvent.Set();
            accessor?.Dispose();
            memory?.Dispose();
            memoryLock?.Dispose();
        }

        private void Listen()
        {
            var handles = new WaitHandle[] { stopEvent, changedEvent };
            while (WaitHandle.WaitAny(handles) == 1)
            {
                SharedMemoryForDigtialOutEventArgs args = null;
                Locked(() => args = new SharedMemoryForDigtialOutEventArgs((EnSharedMemoryChangedActionForDigitalOut)accessor.ReadInt32(4), accessor.ReadInt32(8)));
                EvtSharedMemoryChanged?.Invoke(args);
            }
        }

        private List<BitInfo> ReadBitInfos()
        {
            var bitInfos = new List<BitInfo>();
            int count = Math.Min(accessor.ReadInt32(12), MaxBitInfos);
            for (int i = 0; i < count; i++)
            {
                accessor.Read(HeaderSize + i * BitInfoSize, out StructBitInfo bitInfo);
                bitInfos.Add(new BitInfo(bitInfo.Bit, bitInfo.VirtualVirtualDevice, bitInfo.DigtialOutInstrument));
            }
            return bitInfos;
        }

        private void WriteBitInfos(List<BitInfo> bitInfos)
        {
            int count = Math.Min(bitInfos?.Count ?? 0, MaxBitInfos);
            accessor.Write(12, count);
            for (int i = 0; i < count; i++)
            {
                StructBitInfo bitInfo = bitInfos[i].GetStruct();
                accessor.Write(HeaderSize + i * BitInfoSize, ref bitInfo);
            }
        }

        private void Locked(Action action)
        {
            try
            {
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

        private static string EventName(int virtualVirtualDevice)
        {
            return BaseName + "_Changed" + virtualVirtualDevice;
        }
    }
}
