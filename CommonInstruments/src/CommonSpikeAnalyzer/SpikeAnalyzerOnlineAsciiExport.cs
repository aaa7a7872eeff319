/*
 * Writes spike analysis results as tab-separated text to one writer per array during an online
 * export, using a writer map and a lock from OnlineAsciiExportBase. The header has a
 * parameter-name line and a unit line. Append maps an event's timestamp ID to a hardware ID and an
 * array index, then writes one row per spike and one per closed bin to that array's writer.
 * AppendHistogram lets a caller-supplied delegate format histograms for each array's selected
 * electrodes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Branelor.DataStream;
using GalteLio.Parameter;
using GalteLio.Tools;
using Branelor.MeaConfigurations;
using System.IO;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;

namespace CommonInstruments.CommonSpikeAnalyzer
{
  class SpikeAnalyzerOnlineAsciiExport : OnlineAsciiExportBase
  {
    protected override StringBuilder GetParameterAndUnitLines(string instrumentDisplayName, InstrumentSettings settings)
    {
      StringBuilder parameterAndUnitLines = new StringBuilder();
      base.GetHeader(parameterAndUnitLines, instrumentDisplayName);

      // Columns are channel and time, then one per EnAllSpikeAnalyzerParameter value in enum
      // order. Each entry keeps a trailing tab, and the unit line below uses the same order so
      // units line up with names.
      string strLine = "Channel\tt\t";
      foreach (EnAllSpikeAnalyzerParameter parameter in Enum.GetValues(typeof(EnAllSpikeAnalyzerParameter)))
      {
        ParameterDescription parameterDescription = ParameterHelper.GetDescription(parameter);
        strLine += parameterDescription.NameForExport + "\t";
      }
      parameterAndUnitLines.AppendLine(strLine);

      strLine = "\t[s]\t";
      foreach (EnAllSpikeAnalyzerParameter parameter in Enum.GetValues(typeof(EnAllSpikeAnalyzerParameter)))
      {
        ParameterDescription parameterDescription = ParameterHelper.GetDescription(parameter);
        strLine += "[" + parameterDescription.UnitForExport + "]\t";
      }
      parameterAndUnitLines.AppendLine(strLine);
      return parameterAndUnitLines;
    }

    /// <summary>
    /// Only the ID of ise selects the file, so ise and iseBin are expected to belong to the same
    /// ID.
    /// </summary>
    public void Append(Dictionary<int, int> mapTimestampIDtoHWEntityID, MeaLayout meaLayout, SpikeAnalyzerEvent ise, SpikeAnalyzerEvent iseBin)
    {
      lock (writerLock)
      {
        // Without a writer map there is nowhere to write, so the event is dropped.
        if (mapArrayIndexToStreamWriter == null)
        {
          return;
        }
        int id = ise.ID;
        // Throws KeyNotFoundException if the event's ID has no entry in the map.
        int hardwareID = mapTimestampIDtoHWEntityID[id];
        int arrayIndex = meaLayout.GetArrayFromHardwareID(hardwareID);
        StreamWriter streamWriter;
        if (!mapArrayIndexToStreamWriter.TryGetValue(arrayIndex, out streamWriter))
        {
          // this stream is not selected in this online ascii export
          return;
        }
        var line = GetLine(meaLayout, ise, iseBin, hardwareID);
        // Writing happens under writerLock, so lines from concurrent events are never interleaved
        // within one file.
        streamWriter.Write(line.ToString());
      }
    }

    private static StringBuilder GetLine(MeaLayout meaLayout, SpikeAnalyzerEvent ise, SpikeAnalyzerEvent iseBin, int hardwareID)
    {
      StringBuilder line = new StringBuilder();
      var branelorElectrode = meaLayout.GetElectrodeFromHardwareID(hardwareID);
      foreach (SpikeAnalyzerData analyzerData in ise.AnalyzerData)
      {
        string strLine = branelorElectrode.Name + "\t";
        // Microsecond timestamps become seconds with five decimals; for example, 1234567 becomes
        // 1.23457.
        strLine += (((double)analyzerData.timestamp) / 1e6).ToString("F5") + "\t";
        var factor = ParameterHelper.GetDescription(EnSpikeAnalyzerParameter.Isi).ConversionFactorForExport;
        strLine += (analyzerData.isi / factor).ToString("F" + ParameterHelper.GetDescription(EnSpikeAnalyzerParameter.Isi).Precision) + "\t";
        factor = ParameterHelper.GetDescription(EnSpikeAnalyzerParameter.Frequency).ConversionFactorForExport;
        strLine += (analyzerData.frequency / factor).ToString("F" + ParameterHelper.GetDescription(EnSpikeAnalyzerParameter.Frequency).Precision) + "\t";
        // A dash fills the bin-count column, which spike rows do not use.
        strLine += "-";
        line.AppendLine(strLine);
      }

      foreach (SpikeAnalyzerData analyzerData in iseBin.AnalyzerData)
      {
        // Bin rows are marked by a B before the electrode name and have a dash in the interval
        // column.
        string strLine = "B" + branelorElectrode.Name + "\t";
        strLine += (((double)analyzerData.timestamp) / 1e6).ToString("F5") + "\t-\t";
        var factor = ParameterHelper.GetDescription(EnSpikeAnalyzerBinParameter.Frequency).ConversionFactorForExport;
        strLine += (analyzerData.frequency / factor).ToString("F" + ParameterHelper.GetDescription(EnSpikeAnalyzerParameter.Frequency).Precision) + "\t";
        factor = ParameterHelper.GetDescription(EnSpikeAnalyzerBinParameter.Number).ConversionFactorForExport;
        strLine += (analyzerData.number / factor).ToString("F" + ParameterHelper.GetDescription(EnSpikeAnalyzerBinParameter.Number).Precision);
        line.AppendLine(strLine);
      }
      return line;
    }

    public void AppendHistogram(StreamSettings streamSettings, SpikeAnalyzerBase spikeAnalyzer, ExportHistograms exportHistograms)
    {
      if (mapArrayIndexToStreamWriter != null)
      {
        var layout = streamSettings?.MeaLayout;
        if (layout != null)
        {
          lock (writerLock)
          {
            // Each array gets the electrodes selected in the channel state map, but the delegate
            // fills text only for arrays that have a writer.
            for (int arrayIndex = 0; arrayIndex < streamSettings.MeaLayout.GetNumberOfArrays(); arrayIndex++)
            {
              List<MeaElectrode> meaElectrodesForArray = ElectrodeHelper.GetSelectedMeaElectrodesForArray(
                  streamSettings.ChannelStateMap, streamSettings.MeaLayout, arrayIndex);
              StreamWriter streamWriter;
              if (mapArrayIndexToStreamWriter.TryGetValue(arrayIndex, out streamWriter))
              {
                StringBuilder text = new StringBuilder();
                // The delegate decides the histogram format; this method only supplies the buffer
                // and writes the result.
                exportHistograms(meaElectrodesForArray, text, spikeAnalyzer);
                streamWriter.Write(text.ToString());
              }
            }
          }
        }
      }
    }

  }
}
