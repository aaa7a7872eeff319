namespace GalteLio.Parameter
{
    /// <summary>
    /// The data files an offline explorer is to read; handed to IOfflineExplorer.SetDataPath.
    /// </summary>
    public class OfflineEplorerDataPaths
    {
    }
}
