/*
 * Loads instrument plugins through MEF from the directory of a given assembly and makes their
 * metadata and instance creation available to InstrumentFactory. A single shared instance comes
 * from GetInstance, and Start must then run. Start checks the plugin files, builds a directory
 * catalog and container, and composes this object so importedInstruments is filled. Only after
 * both steps succeed are the three InstrumentFactory delegates pointed at this instance's lookup
 * methods. The lookups check each export's metadata with CheckMetadata and split the descriptions
 * into valid ones and ones paired with an error message. Close disposes the catalog and container
 * that Start created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Branelor.Tools;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Contracts;

namespace GalteLio.PluginManagement
{
  public class InstrumentBootstrapper
  {
    /// <summary>
    /// Shared instance handed out by GetInstance; it stays null until the first call.
    /// </summary>
    private static InstrumentBootstrapper instance = null;
    private PluginAssemblySource pluginAssemblySource;
    private AggregateCatalog aggregateCatalog;
    private CompositionContainer container;

    /// <summary>
    /// ComposeParts in ConfigureMEF fills this with one factory per exported instrument, so it
    /// stays null until Start has composed successfully; each factory creates a fresh instrument
    /// when asked.
    /// </summary>
    [ImportMany]
    private IEnumerable<ExportFactory<IMultichannelSuiteInstrument, IBranelorExtensionMetadata>> importedInstruments;

    /// <summary>
    /// The plugin directory is the folder that holds the given assembly, so "/app/bin/Host.dll"
    /// gives "/app/bin"; the list of required files is passed on unchanged and may be null.
    /// </summary>
    private InstrumentBootstrapper(string assemblyLocation, List<string> requiredPlugInFiles)
    {
      string branelorPluginDir = Path.GetDirectoryName(assemblyLocation);
      pluginAssemblySource = new PluginAssemblySource(branelorPluginDir, requiredPlugInFiles);
    }

    public string PluginPath => pluginAssemblySource.BranelorPluginPath;

    /// <summary>
    /// Only the first call's arguments are used; later calls return the same instance and ignore
    /// assemblyLocation and requiredPlugInFiles.
    /// </summary>
    public static InstrumentBootstrapper GetInstance(string assemblyLocation, List<string> requiredPlugInFiles = null)
    {
      if (instance == null)
      {
        instance = new InstrumentBootstrapper(assemblyLocation, requiredPlugInFiles);
      }

      return instance;
    }

    /// <summary>
    /// Each step runs only if the previous one succeeded, so a failed file check skips MEF and a
    /// failed composition leaves InstrumentFactory untouched; warningMessage can be set even when
    /// the result is OK, from catalog load errors.
    /// </summary>
    public ResultTuple Start(out string warningMessage)
    {
      warningMessage = null;
      ResultTuple result = pluginAssemblySource.CheckBranelorPluginFiles1();
      if (result.IsOK())
      {
        result = ConfigureMEF(out warningMessage);
      }

      if (result.IsOK())
      {
        InstrumentFactory.GetAllInstrumentDescriptions = b => GetAllInstrumentDescriptions(b);
        InstrumentFactory.GetAllInstrumentDescriptionsWhere = (a, b) => GetAllInstrumentDescriptionsWhere(a, b);
        InstrumentFactory.GetInstrumentInstanceByPredicate = a => GetInstrumentInstanceByPredicate(a);
      }

      return result;
    }

    /// <summary>
    /// Relies on Start having reached ConfigureMEF, since both objects are only created there.
    /// </summary>
    public void Close()
    {
      aggregateCatalog.Dispose();
      container.Dispose();
    }

    /// <summary>
    /// Gathers every problem into one newline-separated message prefixed with the display name,
    /// except that the Guid and UniqueName checks form one chain and report only the first of
    /// those. For example, UniqueName "my-plugin" with version 0.0.0 and a valid category and
    /// cardinality gives "Name: UniqueName contains invalid characters space or -\nInvalid or
    /// missing plugin version.\n..."; an empty message means OK.
    /// </summary>
    static ResultTuple CheckMetadata(IBranelorExtensionMetadata metadata)
    {
      string resultString = string.Empty;
      if (metadata.Guid == null)
      {
        resultString += "Guid not found or invalid";
        resultString += "\n";
      }
      else if (string.IsNullOrEmpty(metadata.UniqueName))
      {
        resultString += "UniqueName not found";
        resultString += "\n";
      }
      else if (metadata.UniqueName.Contains(" ") || metadata.UniqueName.Contains("-"))
      {
        resultString += "UniqueName contains invalid characters space or -";
        resultString += "\n";
      }


      // A version is rejected only when all three parts are zero; 0.0.1 passes.
      if (metadata.VersionMajor == 0 && metadata.VersionMinor == 0 && metadata.VersionPatchLevel == 0)
      {
        resultString += "Invalid or missing plugin version.\n";
        resultString += "Attributes VersionMajor, VersionMinor and VersionPatchLevel must be present and at least one != 0";
        resultString += "\n";
      }

      if (metadata.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.NONE))
      {
        resultString += "Invalid device category";
        resultString += "\n";
      }

      // A non-empty cardinality string is also rejected when parsing it yields NONE.
      if (string.IsNullOrEmpty(metadata.Cardinality))
      {
        resultString += "Empty or missing cardinality";
        resultString += "\n";
      }
      else if (ExtensionEnumerations.ParseCardinalityString(metadata.Cardinality) == ExtensionEnumerations.InstrumentCardinality.NONE)
      {
        resultString += "Invalid cardinality";
        resultString += "\n";
      }

      ResultTuple result;
      if (resultString == string.Empty)
      {
        result = ResultTuple.CreateOkTuple();
      }
      else
      {
        result = ResultTuple.CreateFailTuple(metadata.DisplayName + ": " + resultString);
      }

      return result;
    }

    /// <summary>
    /// Returns null before composition or when nothing was imported; otherwise Item1 holds each
    /// failing description with its error text and Item2 the descriptions that passed
    /// CheckMetadata. Only metadata is read, so no instrument is created.
    /// </summary>
    Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>> GetAllInstrumentDescriptions(bool onlyValidDescriptions)
    {
      string traceText = "GetAllInstrumentDescriptions";
      Trace.WriteLine(traceText);

      // A local copy lets the null check, the empty check and the select all see the same
      // sequence.
      IEnumerable<ExportFactory<IMultichannelSuiteInstrument, IBranelorExtensionMetadata>> local_importedInstruments = importedInstruments;
      if (local_importedInstruments is null)
      {
        Trace.WriteLine("importedInstruments is null");
        return null;
      }

      if (!local_importedInstruments.Any())
      {
        Trace.WriteLine("importedInstruments count is 0");
        return null;
      }
      List<IBranelorExtensionMetadata> allInstrumentDescriptions = local_importedInstruments.Select(e => e.Metadata).ToList();

      const string traceTestMessage = "GetAllInstrumentDescriptions after select";
      Trace.WriteLine(traceTestMessage);

      List<IBranelorExtensionMetadata> validDescriptions = new List<IBranelorExtensionMetadata>();
      List<Tuple<string, IBranelorExtensionMetadata>> errorDescriptions = new List<Tuple<string, IBranelorExtensionMetadata>>();

      IBranelorExtensionMetadata firstDescription = allInstrumentDescriptions.FirstOrDefault();
      if (firstDescription == null)
      {
        Trace.WriteLine("descriptions are null");
      }
      else
      {
        Trace.WriteLine("description found, write all descriptions");
        foreach (IBranelorExtensionMetadata metadata in allInstrumentDescriptions)
        {
          ResultTuple res = CheckMetadata(metadata);
          if (res.IsOK())
          {
            Trace.TraceInformation("valid description added for {0}", metadata.DisplayName);
            validDescriptions.Add(metadata);
          }
          else
          {
            Trace.TraceInformation("error description added for {0}", metadata.DisplayName);
            errorDescriptions.Add(new Tuple<string, IBranelorExtensionMetadata>(res.Message, metadata));
          }
        }
      }
      return new Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>>(errorDescriptions, validDescriptions);
    }

    /// <summary>
    /// Starts from the valid descriptions of GetAllInstrumentDescriptions and keeps those that
    /// match the predicate; the returned error list starts empty and does not take the errors from
    /// that call. Returns null when that call returns null.
    /// </summary>
    Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>> GetAllInstrumentDescriptionsWhere(Predicate<IBranelorExtensionMetadata> predicate, bool onlyValidDescriptions)
    {
      string traceText2 = "calling GetAllInstrumentDescriptionsWhere: {0}";
      Trace.TraceInformation(traceText2, predicate);

      Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>> allInstrumentDescriptions = GetAllInstrumentDescriptions(true);
      if (allInstrumentDescriptions != null)
      {
        Trace.WriteLine("calling instruments where");
        List<IBranelorExtensionMetadata> filteredInstruments = allInstrumentDescriptions.Item2.Where(description => predicate(description)).ToList();
        List<Tuple<string, IBranelorExtensionMetadata>> errorDescriptions = new List<Tuple<string, IBranelorExtensionMetadata>>();
        // When nothing matches, the result holds an empty valid list and an empty error list, not
        // null.
        if (filteredInstruments.FirstOrDefault() == null)
        {
          Trace.TraceInformation("filteredInstruments where are null");
          return new Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>>(errorDescriptions, filteredInstruments.ToList());
        }

        if (!onlyValidDescriptions)
        {
          return new Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>>(errorDescriptions, filteredInstruments.ToList());
        }

        List<IBranelorExtensionMetadata> validDescriptions = new List<IBranelorExtensionMetadata>();
        foreach (IBranelorExtensionMetadata metadata in filteredInstruments)
        {
          ResultTuple res = CheckMetadata(metadata);
          if (res.IsOK())
          {
            validDescriptions.Add(metadata);
          }
          else
          {
            errorDescriptions.Add(new Tuple<string, IBranelorExtensionMetadata>(res.Message, metadata));
          }
        }
        return new Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>>(errorDescriptions, validDescriptions);
      }

      Trace.WriteLine("allInstrumentDescriptions were null");
      return null;
    }

    /// <summary>
    /// Picks the first export whose metadata matches, without running CheckMetadata, and creates a
    /// new instrument instance through its factory on each call; returns null when none matches.
    /// </summary>
    Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> GetInstrumentInstanceByPredicate(Predicate<IBranelorExtensionMetadata> predicate)
    {
      ExportFactory<IMultichannelSuiteInstrument, IBranelorExtensionMetadata> first = importedInstruments.Where(a => predicate(a.Metadata)).FirstOrDefault();
      if (first != null)
      {
        return new Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument>(first.Metadata, first.CreateExport().Value);
      }
      return null;
    }

    /// <summary>
    /// Builds the catalog from the plugin directory, creates the container and composes this
    /// object; a non-.NET file in the directory fails the start, while catalog load errors only
    /// become the warning.
    /// </summary>
    private ResultTuple ConfigureMEF(out string warningMessage)
    {
      warningMessage = null;
      Trace.WriteLine("MEF configure:");

      try
      {
        SafeDirectoryCatalog directoryCatalog = new SafeDirectoryCatalog(pluginAssemblySource.BranelorPluginPath);
        if (directoryCatalog.ErrorString != null)
        {
          warningMessage = directoryCatalog.ErrorString;
        }

        aggregateCatalog = new AggregateCatalog(directoryCatalog);
      }
      catch (BadImageFormatException e)
      {
        return ResultTuple.CreateFailTuple("Error\n" + "Plugin directory must contain only .NET assembly files" + e.Message);
      }

      try
      {
        // Counting the parts forces their types to load, so load failures surface here and are
        // only traced.
        Trace.TraceInformation("Aggregate-Catalog Parts: {0}", aggregateCatalog.Parts.Count());
      }
      catch (ReflectionTypeLoadException e)
      {
        Trace.TraceInformation("Aggregate-Catalog Parts exception: {0}", e.Message);
      }

      container = new CompositionContainer(aggregateCatalog);
      Trace.TraceInformation("Bootstrap configure " + pluginAssemblySource.BranelorPluginPath);
      // Registers the container itself as an export so plugins can import it.
      var batch = new CompositionBatch();
      batch.AddExportedValue(container);

      container.Compose(batch);

      try
      {
        // Fills importedInstruments through the ImportMany attribute.
        container.ComposeParts(this);

        Trace.TraceInformation("ComposeParts -> Imported Parts: {0}", importedInstruments.Count());
        return ResultTuple.CreateOkTuple();
      }
      catch (ReflectionTypeLoadException ex)
      {
        Trace.WriteLine("ReflectionTypeLoadException during ComposeParts");
        string resultString = "Error\n";
        // Each loader exception's message is appended on its own line after "Error".
        foreach (Exception e in ex.LoaderExceptions)
        {
          resultString += e.Message;
          resultString += "\n";
        }
        return ResultTuple.CreateFailTuple(resultString);
      }
    }
  }
}
