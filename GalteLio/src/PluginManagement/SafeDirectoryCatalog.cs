using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;

namespace GalteLio.PluginManagement
{
  /// <summary>
  /// A catalog of the parts in the assemblies of one folder. An assembly whose types cannot be
  /// loaded is left out and named in ErrorString instead of failing the whole catalog; a file that
  /// is no .NET assembly throws BadImageFormatException.
  /// </summary>
  public class SafeDirectoryCatalog : ComposablePartCatalog
  {
    private readonly AggregateCatalog catalog = new AggregateCatalog();

    public SafeDirectoryCatalog(string directory)
    {
      foreach (string file in Directory.GetFiles(directory, "*.dll").OrderBy(f => f))
      {
        var assemblyCatalog = new AssemblyCatalog(file);
        try
        {
          // Reading the parts loads the types, so a type load failure shows up here.
          if (assemblyCatalog.Parts.Any())
          {
            catalog.Catalogs.Add(assemblyCatalog);
          }
        }
        catch (ReflectionTypeLoadException ex)
        {
          ErrorString += "Could not load plugin " + Path.GetFileName(file) + ": " +
                         string.Join("; ", ex.LoaderExceptions.Where(e => e != null).Select(e => e.Message).Distinct()) + "\n";
        }
      }
    }

    /// <summary>
    /// Null when every assembly could be read.
    /// </summary>
    public string ErrorString { get; private set; }

    public override IQueryable<ComposablePartDefinition> Parts => catalog.Parts;

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        catalog.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
