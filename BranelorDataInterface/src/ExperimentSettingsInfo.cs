/*
 * Collects per-instrument settings for an experiment in one list and answers queries over it: name
 * pairs in insertion order, and whether, and which, instrument supplies the data source. The
 * nested settings types are structs, so each added instrument is stored as a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.DataInterface
{
    public class ExperimentSettingsInfo
    {
        List<InstrumentInfo> InstrumentSettingsInfos { get; set; }
 
        public ExperimentSettingsInfo()
        {
            InstrumentSettingsInfos = new List<InstrumentInfo>();
        }

        /// <summary>
        /// Shares the other object's list rather than copying it, so instruments added through
        /// either object appear in both.
        /// </summary>
        public ExperimentSettingsInfo(ExperimentSettingsInfo esi)
        {
            InstrumentSettingsInfos = esi.InstrumentSettingsInfos;
        }

        /// <summary>
        /// Duplicates are kept, since nothing checks UniqueName.
        /// </summary>
        public void AddInstrumentSettingsInfo (InstrumentInfo isi)
        {
            InstrumentSettingsInfos.Add(isi);
        }

        /// <summary>
        /// Returns (UniqueName, DisplayName) pairs in insertion order; an empty list yields an
        /// empty result.
        /// </summary>
        public List<(string, string)> GetInstrumentNames()
        {
            List<(string, string)> AllNames = new List<(string, string)>();
            foreach (InstrumentInfo isi in InstrumentSettingsInfos)
            {
                AllNames.Add((isi.UniqueName, isi.DisplayName));
            }
            return AllNames;
        }

        public bool HasDataSourceInfo()
        {
            return (InstrumentSettingsInfos.Where(isi => isi.IsDataSource == true).Count() > 0);
        }

        /// <summary>
        /// With several flagged instruments the earliest added wins; with none, a default struct
        /// comes back, whose strings are null and whose SampleRateElectrodes and Tick are zero.
        /// </summary>
        public DataSourceInfo GetDataSourceInfo()
        {
            if (HasDataSourceInfo())
            {
                return InstrumentSettingsInfos.Where(isi => isi.IsDataSource == true).Select(isi => isi.DataSourceInfo).First();
            }
            else
            {
                return new DataSourceInfo();
            }
        }

        public struct InstrumentInfo
        {
            public string UniqueName { get; set; }
            public string DisplayName { get; set; }
            public int Instance { get; set; }
            public string UserDefinedName { get; set; }
            public bool IsDataSource { get; set; }

            public DataSourceInfo DataSourceInfo { get; set; }
            public DataAcquisitionSettingsInfo DataAcquisitionSettingsInfo { get; set; }
        }

        public struct DataSourceInfo
        {
            public string DeviceName { get; set; }
            public string SerialNumber { get; set; }
            public decimal SampleRateElectrodes { get; set; }
            public int Tick { get; set; }
        }

        public struct DataAcquisitionSettingsInfo
        {
            public bool VideoSyncEnabled { get; set; }
        }
    }
}
