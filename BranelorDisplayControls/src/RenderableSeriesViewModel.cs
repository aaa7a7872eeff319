namespace BranelorDisplayControls
{
    /// <summary>
    /// A curve of a display: its name and its points.
    /// </summary>
    public class RenderableSeriesViewModel
    {
        public RenderableSeriesViewModel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public DataSeries DataSeries { get; } = new DataSeries();
    }
}
