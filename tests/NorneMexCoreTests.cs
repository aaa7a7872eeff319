/*
 * Drives the instrument framework's ports, streams, trigger handling, MEF export and settings
 * serialization with a minimal instrument that only records what reaches it. Instruments are
 * connected the same way each time, by asking the target's in port and then letting it connect.
 * Packets and events are then sent through the source's out port, and the test instrument's
 * collections are read back. Tests wait up to 5000 ms for a packet, and 300 ms when proving that
 * none arrives. Each test that starts processing stops it again at its end. The last test works on
 * the sweep interval handler and the triggered data queue directly, without instruments.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.Tools;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Xunit;

namespace Tests
{
    public class NorneMexCoreTests
    {
        /// <summary>
        /// An instrument with one electrode in port and one electrode out port, as the plug-ins
        /// build them, that records what reaches it.
        /// </summary>
        [BranelorExtensionMetadata(UniqueName = "TestInstrument", DisplayName = "Test", DeviceCategory = "None", PaletteCategory = "General",
            Guid = "0C3F1D8E-5B7A-4E63-9A44-1F2B3C4D5E6F", VersionMajor = 1, Cardinality = "Multiple")]
        private class TestInstrument : DataProcessingInstrument
        {
            /// <summary>
            /// A blocking collection lets a test wait, with a timeout, for each packet the base
            /// class delivers to DoContinuousWork.
            /// </summary>
            public readonly BlockingCollection<DataEventArgs> Received = new BlockingCollection<DataEventArgs>();
            /// <summary>
            /// Changes are kept in arrival order, and the tests read the most recent one with
            /// Last().
            /// </summary>
            public readonly List<Tuple<EnStreamSettingsChangedAction, StreamSettingsChangedEventArgs>> Changes = new List<Tuple<EnStreamSettingsChangedAction, StreamSettingsChangedEventArgs>>();
            /// <summary>
            /// Becomes the out value of HandleInPortStreamSettingsChanged; when it is true, the
            /// base passes the change on to the next instrument.
            /// </summary>
            public bool NotifyOutPorts;

            public TestInstrument() : this(EnPortMultiplicity.Single)
            {
            }

            public TestInstrument(EnPortMultiplicity inPortMultiplicity)
            {
                // The settings object is created before the ports, and the XML settings test
                // writes and reads it back.
                Settings = new InstrumentSettings();
                // The in port and out port share the electrode type and the raw specific type, so
                // any two test instruments can be connected out to in.
                AddDataInPort(new SampledDataStreamSettings(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, "In"), inPortMultiplicity);
                AddDataOutPort(new SampledDataStreamSettings(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, "Out"));
            }

            /// <summary>
            /// The ports are looked up by stream type on every access, not cached.
            /// </summary>
            public DataInPort InPort => Ports.GetDataInPort(EnStreamType.Electrode);

            public DataOutPort OutPort => Ports.GetDataOutPort(EnStreamType.Electrode);

            /// <summary>
            /// All four lifecycle hooks succeed without doing anything, so any refusal or dropped
            /// packet in the tests comes from the base class.
            /// </summary>
            protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args) => ResultTuple.CreateOkTuple();

            protected override ResultTuple DoStopDataProcessing(bool miniRecordingFinished) => ResultTuple.CreateOkTuple();

            protected override ResultTuple DoSuspendDataProcessing() => ResultTuple.CreateOkTuple();

            protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds) => ResultTuple.CreateOkTuple();

            /// <summary>
            /// Every packet the base class lets through is recorded, so a packet missing from
            /// Received was held back by the base.
            /// </summary>
            protected override void DoContinuousWork(DataEventArgs dataArgs) => Received.Add(dataArgs);

            public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
            {
                Changes.Add(Tuple.Create(changedAction, args));
                notifyOutPort = NotifyOutPorts;
            }
        }

        /// <summary>
        /// A test instrument that starts on the event of the stream it is linked to and stops a
        /// set time later, as a recorder set to "start on event" with a timed stop.
        /// </summary>
        private class EventStartTimedStop : TestInstrument
        {
            /// <summary>
            /// Records the trigger start of each stop interval the base class reports.
            /// </summary>
            public readonly BlockingCollection<long> Stops = new BlockingCollection<long>();

            /// <summary>
            /// The parameterless base constructor runs first, so this instrument also has a single
            /// electrode in port.
            /// </summary>
            public EventStartTimedStop(StreamID events, long stopTimeInNanoSeconds)
            {
                var setup = new TriggerSetup();
                setup.StartTriggerConfiguration.TriggerMode = EnTriggerMode.Event;
                setup.StartTriggerConfiguration.EventStreamIDStart = events;
                setup.StopTriggerConfiguration.TriggerMode = EnTriggerMode.Timer;
                setup.StopTriggerConfiguration.StopTime = stopTimeInNanoSeconds;
                // Replaces the base class's trigger setups with this single event-start and
                // timed-stop setup.
                triggerSetups = new List<TriggerSetup> { setup };
            }

            public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
            {
                // The base call keeps recording the change and sets notifyOutPort.
                base.HandleInPortStreamSettingsChanged(args, changedAction, out notifyOutPort, isFromDeserialize, deviceID);
                if (changedAction == EnStreamSettingsChangedAction.ConnectionAdded)
                {
                    // Registers each newly connected stream with the base's progress handler; the
                    // timed-stop test relies on the progress it later sends on that stream.
                    progressHandler.AddStream(args.StreamSettings);
                }
            }

            protected override void HandleStopTrigger(WorkingInterval wi) => Stops.Add(wi.TriggerStart);
        }

        private class Importer
        {
            /// <summary>
            /// MEF fills this field during composition; the null only keeps the field initialised
            /// until then.
            /// </summary>
            [ImportMany]
            public IEnumerable<ExportFactory<IMultichannelSuiteInstrument, IBranelorExtensionMetadata>> Instruments = null;
        }

        /// <summary>Connects as InstrumentControl does: ask the in port, then let it connect.</summary>
        private static ResultTuple Connect(TestInstrument source, TestInstrument target)
        {
            // The returned result is this check's result, not the outcome of the connect itself.
            ResultTuple result = target.InPort.CanConnectToOutPort(source.OutPort);
            if (result.IsOK())
            {
                // Connects only when the check passed, so a refused connection leaves both ports
                // unchanged.
                target.InPort.HandleConnectToOutPort(target, source.OutPort, false, null);
            }

            return result;
        }

        private static DataPacketEventArgs Packet(TestInstrument source, long from)
        {
            // One channel, id 1, holding three samples.
            var data = new Dictionary<int, DataChunk<int>> { { 1, new DataChunk<int>(1, from, false, new[] { 1, 2, 3 }) } };
            // The packet is stamped with the source out port's stream id and covers from to from +
            // 150.
            return new DataPacketEventArgs(source.OutPort.OutPortStreamSettings.StreamID, new RawDataPacket<int>(from, from + 150, data));
        }

        [Fact]
        public void DataSentOnAnOutPortReachesEachConnectedInPortUntilItDisconnects()
        {
            var source = new TestInstrument();
            var first = new TestInstrument();
            var second = new TestInstrument();
            Assert.True(Connect(source, first).IsOK());
            Assert.True(Connect(source, second).IsOK());
            // Processing must be started before the base class delivers packets to
            // DoContinuousWork.
            first.StartDataProcessing(true, null);
            second.StartDataProcessing(true, null);

            DataPacketEventArgs packet = Packet(source, 0);
            source.OutPort.SendEvtNewData(packet);
            Assert.True(first.Received.TryTake(out DataEventArgs atFirst, 5000));
            Assert.True(second.Received.TryTake(out DataEventArgs atSecond, 5000));
            // Both receivers get the very same instance that was sent; no copy is made for each in
            // port.
            Assert.Same(packet, atFirst);
            Assert.Same(packet, atSecond);

            second.InPort.HandleDisconnectFromOutPort(source.OutPort.ID);
            DataPacketEventArgs next = Packet(source, 150);
            source.OutPort.SendEvtNewData(next);
            Assert.True(first.Received.TryTake(out DataEventArgs stillAtFirst, 5000));
            Assert.Same(next, stillAtFirst);
            // Waits 300 ms, because a check that nothing arrives cannot wait indefinitely.
            Assert.False(second.Received.TryTake(out _, 300));

            first.StopDataProcessing(false);
            second.StopDataProcessing(false);
        }

        [Fact]
        public void APacketArrivingWhileSuspendedIsDroppedAndPacketsReachTheInstrumentAgainAfterResume()
        {
            var source = new TestInstrument();
            var target = new TestInstrument();
            Connect(source, target);
            target.StartDataProcessing(true, null);
            Assert.True(target.SuspendDataProcessing().IsOK());

            // This packet is sent while the target is suspended.
            source.OutPort.SendEvtNewData(Packet(source, 0));

            Assert.True(target.ResumeDataProcessing(0).IsOK());
            DataPacketEventArgs next = Packet(source, 150);
            source.OutPort.SendEvtNewData(next);
            Assert.True(target.Received.TryTake(out DataEventArgs received, 5000));
            // Received is first in, first out, so if the packet sent during suspension had been
            // queued it would have been taken here instead of next.
            Assert.Same(next, received);
            target.StopDataProcessing(false);
        }

        [Fact]
        public void ConnectingKeepsACopyOfTheStreamSettingsAndDisconnectingRemovesIt()
        {
            var source = new TestInstrument();
            var target = new TestInstrument();
            Connect(source, target);

            // Connecting stores one stream settings object in the in port.
            StreamSettings copy = Assert.Single(target.InPort.InPortStreamSettings);
            // The stored object is a separate instance, yet it keeps the stream's Guid, records
            // the origin port id and points back to the in port that owns it.
            Assert.NotSame(source.OutPort.OutPortStreamSettings, copy);
            Assert.Equal(source.OutPort.OutPortStreamSettings.StreamID.Guid, copy.StreamID.Guid);
            Assert.Equal(source.OutPort.ID, copy.OriginPortID);
            Assert.Same(target.InPort, copy.OwnPort);
            Assert.Equal(1, target.InPort.NumberOfConnections);
            // The connection is reported to the instrument through
            // HandleInPortStreamSettingsChanged.
            Assert.Equal(EnStreamSettingsChangedAction.ConnectionAdded, target.Changes.Last().Item1);

            target.InPort.HandleDisconnectFromOutPort(source.OutPort.ID);
            Assert.Empty(target.InPort.InPortStreamSettings);
            Assert.Equal(0, target.InPort.NumberOfConnections);
            Assert.Equal(EnStreamSettingsChangedAction.ConnectionRemoved, target.Changes.Last().Item1);

            // A second disconnect from the same port changes nothing.
            target.InPort.HandleDisconnectFromOutPort(source.OutPort.ID);
            Assert.Equal(0, target.InPort.NumberOfConnections);
        }

        [Fact]
        public void AnInPortRefusesWhatItsMultiplicityAndStreamTypeForbid()
        {
            var single = new TestInstrument(EnPortMultiplicity.Single);
            Assert.True(Connect(new TestInstrument(), single).IsOK());
            // A single in port refuses a second connection.
            Assert.False(Connect(new TestInstrument(), single).IsOK());
            // A null out port gives a failed result rather than an exception.
            Assert.False(single.InPort.CanConnectToOutPort(null).IsOK());

            var multi = new TestInstrument(EnPortMultiplicity.Multi);
            Assert.True(Connect(new TestInstrument(), multi).IsOK());
            Assert.True(Connect(new TestInstrument(), multi).IsOK());
            Assert.Equal(2, multi.InPort.InPortStreamSettings.Count);

            var otherType = new TestInstrument();
            // Adds an event out port to a test instrument so a type mismatch can be tried.
            otherType.Ports.AddDataOutPort(otherType, EnPortMultiplicity.Multi, new StreamSettings(EnStreamType.Event, EnStreamSpecificType.Events, "Events"));
            DataOutPort eventPort = otherType.Ports.GetDataOutPort(EnStreamType.Event);
            // The electrode in port refuses the event stream.
            Assert.False(new TestInstrument().InPort.CanConnectToOutPort(eventPort).IsOK());

            // The diagram links ports by stream type: a filtered electrode stream finds the raw in port.
            var raw = new TestInstrument();
            // The lookup ignores the specific type and finds the port by stream type, so a
            // filtered electrode stream lands on the raw electrode in port.
            Assert.Same(raw.InPort, raw.Ports.GetDataInPort(EnStreamType.Electrode, EnStreamSpecificType.eFilteredAnalog));

            // A recorder's continuous in port takes streams of every type and is found under each.
            var recorder = new TestInstrument();
            // The continuous in port is declared with only one analog stream, yet the next lookup
            // finds it under the event type as well.
            recorder.Ports.AddContinuousDataInPort(recorder, EnPortMultiplicity.Multi, new List<StreamSettings> { new StreamSettings(EnStreamType.stAnalog, EnStreamSpecificType.saRawDataAnalog, "Raw") });
            DataInPort continuous = recorder.Ports.GetDataInPort(EnStreamType.Event, EnStreamSpecificType.Events);
            Assert.IsType<ContinuousDataInPort>(continuous);
            Assert.True(continuous.CanConnectToOutPort(eventPort).IsOK());
        }

        [Fact]
        public void AChannelChangeUpdatesTheInPortCopyAndIsPassedOnWhenTheInstrumentAsks()
        {
            var source = new TestInstrument();
            // The assertion below, that 2 and 3 end up selected after 1 is deselected and 3
            // selected, shows that 1 and 2 start out selected among 1, 2 and 3.
            source.OutPort.OutPortStreamSettings.ChannelStateMap.GenerateMapFromHwIDs(new List<int> { 1, 2, 3 }, new List<int> { 1, 2 });
            // Setting NotifyOutPorts makes the middle instrument pass the change on to the last
            // one.
            var middle = new TestInstrument { NotifyOutPorts = true };
            var last = new TestInstrument();
            Connect(source, middle);
            // The connections are made after the map is generated, so the middle instrument's in
            // port copy starts with 1 and 2 selected.
            Connect(middle, last);

            source.OutPort.OutPortStreamSettings.ChannelStateMap.Add(1, ChannelStateMap.EnChannelState.Deselected);
            source.OutPort.OutPortStreamSettings.ChannelStateMap.Add(3, ChannelStateMap.EnChannelState.Selected);
            // Only the source's own map was changed above; the event is what carries the change to
            // the connected in ports.
            source.OutPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(source.OutPort.OutPortStreamSettings, source.OutPort, EnStreamSettingsChangedAction.ChannelChanged));

            StreamSettingsChangedEventArgs args = middle.Changes.Last().Item2;
            // The middle instrument receives the difference: 1 deselected and 3 selected.
            Assert.Equal(new List<int> { 1 }, args.ChannelChangedActionInfo.DeselectedHwIDs);
            Assert.Equal(new List<int> { 3 }, args.ChannelChangedActionInfo.SelectedHwIDs);
            // The middle instrument's in port copy of the settings is updated as well.
            Assert.Equal(new List<int> { 2, 3 }, middle.InPort.InPortStreamSettings[0].ChannelStateMap.GetSelectedChannelIDs());
            // Actions outside the listed ones reach the next instrument as SettingsChanged.
            Assert.Equal(EnStreamSettingsChangedAction.SettingsChanged, last.Changes.Last().Item1);
        }

        [Fact]
        public void AClassWithTheMetadataAttributeIsExportedAsAnInstrumentWithItsMetadata()
        {
            var importer = new Importer();
            // The catalog holds only the test instrument, so exactly one export can be found.
            using (var container = new CompositionContainer(new TypeCatalog(typeof(TestInstrument))))
            {
                container.ComposeParts(importer);
                ExportFactory<IMultichannelSuiteInstrument, IBranelorExtensionMetadata> factory = Assert.Single(importer.Instruments);
                Assert.Equal("TestInstrument", factory.Metadata.UniqueName);
                // The metadata keeps cardinality as a string, and "Multiple" parses to the
                // Multiple enumeration value.
                Assert.Equal(ExtensionEnumerations.InstrumentCardinality.Multiple, ExtensionEnumerations.ParseCardinalityString(factory.Metadata.Cardinality));
                // Each CreateExport call builds a new instrument instance.
                Assert.IsType<TestInstrument>(factory.CreateExport().Value);
            }
        }

        [Fact]
        public void SettingsWrittenAsXmlAreReadBackIntoANewInstrument()
        {
            var saved = new TestInstrument();
            // Both the name and the open-window flag set here are read back from the XML.
            saved.SetUserDefinedName("Left hemisphere");
            saved.OpenUI();

            var loaded = new TestInstrument();
            // The settings XML is wrapped in a Settings root element before it is read in.
            ResultTuple result = loaded.SetSettingsFromXmlString("<Settings>" + saved.Settings.GetXmlString() + "</Settings>", null, null);

            Assert.True(result.IsOK(), result.Message);
            Assert.Equal("Left hemisphere", loaded.UserDefinedInstrumentName);
            Assert.True(loaded.Settings.IsInstrumentWindowOpen);
            // Malformed XML gives a failed result rather than an exception.
            Assert.False(loaded.SetSettingsFromXmlString("<Settings><Broken", null, null).IsOK());
        }

        [Fact]
        public void AnEventStartWithATimedStopStopsTheSetTimeAfterTheEvent()
        {
            var source = new TestInstrument();
            StreamID stream = source.OutPort.OutPortStreamSettings.StreamID;
            // 2,000,000 ns is 2000 in the event's time base, so the stop falls at 1000 + 2000 =
            // 3000.
            var target = new EventStartTimedStop(stream, 2000000);
            Connect(source, target);
            target.StartDataProcessing(true, null);

            source.OutPort.SendEvtNewTriggerTimestamps(new TriggerTimestampsEventArgs(stream, new DataEvent<int>(1, 1000, 0, false)));
            // Progress up to 5000 passes the stop time of 3000, which lets the base report the
            // stop interval.
            source.OutPort.SendEvtProgress(new ProgressEventArgs(5000, stream));

            // 2 ms (in nanoseconds) after the event at 1000 microseconds.
            Assert.True(target.Stops.TryTake(out long stop, 5000));
            Assert.Equal(3000, stop);
            target.StopDataProcessing(false);
        }

        [Fact]
        public void ASweepTriggerGivesItsWindowOnlyOnceTheDataAfterItHasArrived()
        {
            // With these arguments each window runs from 2000 before its trigger to 10000 after
            // it, as the assertions below show.
            var handler = new SweepTriggerIntervalHandler(10, 2);
            handler.AddTriggerEvent(50000, null);
            // The triggers are added out of order, and only the window of the one at 20000 can
            // close by 30000; the window of 50000 would end at 60000.
            handler.AddTriggerEvent(20000, null);

            // At 29999 the window ending at 30000 is not complete yet, so nothing is given.
            Assert.Empty(handler.GetIntervalsUpTo(29999));
            WorkingInterval window = Assert.Single(handler.GetIntervalsUpTo(30000));
            Assert.Equal(18000, window.CurrentStart);
            Assert.Equal(30000, window.CurrentStop);
            Assert.Equal(20000, window.TriggerStart);
            Assert.Equal(2000, handler.PreTrigger);

            var source = new TestInstrument();
            var queue = new TriggeredDataQueue();
            StreamID stream = source.OutPort.OutPortStreamSettings.StreamID;
            // The stream must be registered with the queue before data for it is added.
            queue.AddStream(stream, 1000m);
            foreach (long from in new long[] { 0, 15000, 25000, 30000 })
            {
                // Each packet holds 5 samples, one every 1000, valued at their time divided by
                // 1000; the packet at 15000 therefore holds 15 to 19.
                var samples = new Dictionary<int, DataChunk<int>> { { 1, new DataChunk<int>(1, from, false, Enumerable.Range((int)from / 1000, 5).ToArray()) } };
                queue.AddData(stream, new DataPacketEventArgs(stream, new RawDataPacket<int>(from, from + 5000, samples)));
            }

            // The packet that begins before the window is cut to the samples inside it.
            List<DataEventArgs> inWindow = queue.GetDataPacketsFromTo(window.CurrentStart, window.CurrentStop);
            // The packet ending at 5000 lies before the window, the one at 15000 is cut so that it
            // starts at 18000, the one at 25000 is kept whole, and the one at 30000 starts at the
            // window's stop and is left out.
            Assert.Equal(new long[] { 18000, 25000 }, inWindow.Select(p => p.GetTimestamp()));
            Assert.Equal(new[] { 18, 19 }, ((DataPacketEventArgs)inWindow[0]).DataPacket.Data[1].Data);
            // CatchUp drops stored packets that end before 18000, which is only the packet at 0.
            queue.CatchUp(window.CurrentStart);
            // The packet at 15000 is still stored from 15000 uncut, so the earlier cut produced a
            // copy and left the stored packet unchanged.
            Assert.Equal(new long[] { 15000, 25000, 30000 }, queue.GetDataPacketsFromTo(0, long.MaxValue).Select(p => p.GetTimestamp()));
        }
    }
}
