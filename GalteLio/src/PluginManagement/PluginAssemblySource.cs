using System.Collections.Generic;
using System.IO;
using Branelor.Tools;

namespace GalteLio.PluginManagement
{
  /// <summary>
  /// The folder the instrument plug-ins are loaded from and the plug-in files that must be there.
  /// </summary>
  public class PluginAssemblySource
  {
    private readonly List<string> requiredPlugInFiles;

    public PluginAssemblySource(string branelorPluginPath, List<string> requiredPlugInFiles)
    {
      BranelorPluginPath = branelorPluginPath;
      this.requiredPlugInFiles = requiredPlugInFiles ?? new List<string>();
    }

    public string BranelorPluginPath { get; }

    /// <summary>
    /// Fails when the plug-in folder is missing or a required plug-in file is not in it; the
    /// message names every missing file.
    /// </summary>
    public ResultTuple CheckBranelorPluginFiles1()
    {
      if (!Directory.Exists(BranelorPluginPath))
      {
        return ResultTuple.CreateFailTuple("Plugin directory not found: " + BranelorPluginPath);
      }

      ResultTuple result = ResultTuple.CreateOkTuple();
      foreach (string file in requiredPlugInFiles)
      {
        if (!File.Exists(Path.Combine(BranelorPluginPath, file)))
        {
          result.AddFailMessage("Required plugin file not found: " + Path.Combine(BranelorPluginPath, file));
        }
      }

      return result;
    }
  }
}
