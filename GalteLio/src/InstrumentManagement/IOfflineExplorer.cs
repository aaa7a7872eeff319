/*
 * Contract for exploring recorded data offline. After data paths and options are set, it gives the
 * source device ID and file name and explores a data interval. It also reports whether its
 * dispatcher or reader is null and returns the selected stream types.
 */
using Branelor.DataInterface;
using Branelor.DeviceTools;
using GalteLio.Parameter;
using NorneMex.Core.Streams;
using System.Collections.Generic;

namespace GalteLio.InstrumentManagement
{
    public interface IOfflineExplorer
    {
        List<ReRecordingInfo> ReRecordingInfos { get; }
        void SetDataPath(OfflineEplorerDataPaths dataPaths, OfflineExplorerOptions options);
        DeviceID GetOriginalDeviceID();
        string GetOriginalFileName();
        void ExploreDataInterval();
        bool DispatcherIsNull();
        bool ReaderIsNull();
        (EnStreamType, EnStreamSpecificType) GetSelectedStreamType();
        (EnStreamType, EnStreamSpecificType) GetSelectedTriggerStreamType();
    }
}
