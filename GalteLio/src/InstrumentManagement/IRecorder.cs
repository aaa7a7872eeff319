using Branelor.DataInterface;
using Branelor.DeviceTools;
using Branelor.Tools;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace GalteLio.InstrumentManagement
{
    public interface IRecorder
    {
        /// <summary>
        /// The fromTrigger flags tell a start or stop from a trigger apart from a manual one.
        /// </summary>
        void EnableRecorder(bool enable);
        void EnableStartStopTrigger(bool enable);
        void SetOriginalFileName(string originalFileName);
        void SetExperimentXmlString(string serializedInstrumentsAndConnections);
        void SetInstrumentXmlElements(List<XElement> instrumentXmlElements);
        void SetInstrumentSettingsHtml(List<string> instrumentSettingsHtml);
        void SetDataAcquisitionInfo(string name, DeviceID deviceID, List<ReRecordingInfo> reRecInfo = null);
        /// <summary>
        /// A null Guid lets the recorder choose the file identity itself.
        /// </summary>
        ResultTuple StartRecorder(bool fromTrigger, Guid? defineFileGuid);
        /// <summary>
        /// isIoError marks a stop caused by a write failure.
        /// </summary>
        ResultTuple StopRecorder(bool isIoError, bool fromTrigger);
        ResultTuple HandleStart(bool fromTrigger);
        ResultTuple HandleStop(bool fromTrigger);
        void SetRecorderTimeFromStandyMode();
        void SetDataPath(string pathToRecorderDataFiles);
        /// <summary>
        /// With enableOverride false, the given name is not used.
        /// </summary>
        void OverrideFileNameCreation(bool enableOverride, string fileNameOverride);
        void SetVideoSyncEnabled(bool enabled);

        /// <summary>
        /// Is called by frame work when recording has started or stopped and is called from the UI 
        /// Thread and therefore can be used to for UI updates 
        /// </summary>
        event Action<string> EvtFileName;
    }
}
