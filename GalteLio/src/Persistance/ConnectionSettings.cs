/*
 * Empty type with only a parameterless constructor; ExperimentDiagramSettings keeps lists of it.
 */
namespace GalteLio.Persistance
{
  public class ConnectionSettings
  {
    #region Construction

    public ConnectionSettings()
    {
    }
    #endregion
  }
}
