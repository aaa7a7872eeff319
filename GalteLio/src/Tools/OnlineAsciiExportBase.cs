/*
 * Writes an instrument's ASCII export to text files, one StreamWriter per array, held in a map
 * keyed by array index. OpenAnalyzerResultFiles replaces any earlier writers and opens a file for
 * the selected array of an offline instrument, or for every array otherwise.
 * WriteParameterAndUnitLines then writes the subclass's parameter and unit block to the same set
 * of files, and Close closes them. All access to the map goes through writerLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;

namespace GalteLio.Tools
{
  public abstract class OnlineAsciiExportBase
  {
    protected readonly object writerLock = new object();
    /// <summary>
    /// Keys are array indices from MeaLayout; WriteParameterAndUnitLines expects an entry for each
    /// index it writes to, so it must follow OpenAnalyzerResultFiles with the same offline flag and
    /// layout.
    /// </summary>
    protected Dictionary<int, StreamWriter> mapArrayIndexToStreamWriter = new Dictionary<int, StreamWriter>();

    /// <summary>
    /// Set by Close to record whether the last close came from a finished recording; reset to false
    /// whenever the files are reopened.
    /// </summary>
    public bool ClosedFromRecordingFinished { get; private set; }

    protected void GetHeader(StringBuilder sb, string instrumentName)
    {
      sb.AppendLine("Multi Channel Experimenter " + instrumentName + " ASCII Export");
      sb.AppendLine();
    }

    protected abstract StringBuilder GetParameterAndUnitLines(string instrumentDisplayName, InstrumentSettings settings);

    public virtual void OpenAnalyzerResultFiles(bool isOfflineInstrument, int instanceIndex, string instrumentName, string defaultExportDataPath, string exportFileNameBase,
      StreamSettings streamSettings)
    {
      ClosedFromRecordingFinished = false;
      if (streamSettings?.MeaLayout != null)
      {
        lock (writerLock)
        {
          // Errors while disposing old writers are ignored so that reopening always proceeds.
          foreach (StreamWriter writer in mapArrayIndexToStreamWriter.Values)
            try
            {
              writer.Dispose();
            }
            catch
            {
            }

          mapArrayIndexToStreamWriter = new Dictionary<int, StreamWriter>();

          if (isOfflineInstrument)
          {
            OpenAnalyzerResultFiles(instanceIndex, instrumentName, defaultExportDataPath, exportFileNameBase, streamSettings,
              streamSettings.SelectedArrayIndex);
          }
          else
          {
            for (var i = 0; i < streamSettings.MeaLayout.GetNumberOfArrays(); i++)
              OpenAnalyzerResultFiles(instanceIndex, instrumentName, defaultExportDataPath, exportFileNameBase, streamSettings, i);
          }
        }
      }
    }

    /// <summary>
    /// The writer appends to an existing file of the same name and does not flush automatically, so
    /// text stays buffered until Close.
    /// </summary>
    protected virtual void OpenAnalyzerResultFiles(int instanceIndex, string instrumentName, string defaultExportDataPath, string exportFileNameBase, StreamSettings streamSettings, int arrayIndex)
    {
      var nowDateTime = DateTime.Now;
      var dateFormat = nowDateTime.ToString("yyyy-MM-ddTHH-mm-ss");
      var fileName = GetFullOutputFile(defaultExportDataPath, dateFormat, exportFileNameBase, instanceIndex, instrumentName, streamSettings.MeaLayout, arrayIndex);
      lock (writerLock)
      {
        var writer = new StreamWriter(fileName,
          true)
        {
          AutoFlush = false
        };

        mapArrayIndexToStreamWriter.Add(arrayIndex, writer);
      }
    }

    /// <summary>
    /// The name joins the timestamp, the base name, a one-based instance suffix only for instances
    /// above 0, the instrument name, and the array name only when the layout does not have exactly
    /// one array. For example, instance 1, base "Run", instrument "Spikes" and array "A" of two
    /// gives the timestamp followed by "Run_2_Spikes_A.txt".
    /// </summary>
    static string GetFullOutputFile(string defaultExportDataPath, string dateFormat, string exportFileNameBase,
      int instance, string instrumentName, MeaLayout meaLayout, int arrayIndex)
    {
      var filePath = dateFormat + exportFileNameBase;
      if (instance > 0)
      {
        filePath += "_" + (instance + 1);
      }
      filePath = filePath + "_" + instrumentName; ;

      if (meaLayout.GetNumberOfArrays() != 1)
      {
        var arrayName = meaLayout.GetArrayNameFromArrayIndex(arrayIndex);
        filePath = filePath + "_" + arrayName;
      }

      filePath += ".txt";

      return Path.Combine(defaultExportDataPath, filePath);
    }

    public void WriteParameterAndUnitLines(bool isOfflineInstrument, string instrumentDisplayName, StreamSettings streamSettings, InstrumentSettings settings)
    {
      if (streamSettings?.MeaLayout != null)
      {
        lock (writerLock)
        {
          if (isOfflineInstrument)
          {
            var exportString = GetParameterAndUnitLines(instrumentDisplayName, settings);
            mapArrayIndexToStreamWriter[streamSettings.SelectedArrayIndex].Write(exportString.ToString());
          }
          else
          {
            for (var i = 0; i < streamSettings.MeaLayout.GetNumberOfArrays(); i++)
            {
              // The block is built again for each array.
              var exportString = GetParameterAndUnitLines(instrumentDisplayName, settings);
              mapArrayIndexToStreamWriter[i].Write(exportString.ToString());
            }
          }
        }
      }
    }

    /// <summary>
    /// The writers are closed but stay in the map until the next open replaces them.
    /// </summary>
    public void Close(bool fromRecordingFinished)
    {
      lock (writerLock)
      {
        ClosedFromRecordingFinished = fromRecordingFinished;
        foreach (var w in mapArrayIndexToStreamWriter.Values)
          w.Close();
      }
    }
  }
}
