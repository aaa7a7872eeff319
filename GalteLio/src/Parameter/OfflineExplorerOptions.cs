namespace GalteLio.Parameter
{
    /// <summary>
    /// How an offline explorer reads its data; handed to IOfflineExplorer.SetDataPath.
    /// </summary>
    public class OfflineExplorerOptions
    {
    }
}
