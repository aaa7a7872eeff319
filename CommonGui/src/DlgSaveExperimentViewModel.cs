namespace CommonGui
{
    /// <summary>
    /// Is responsible for defining the properties that can be set in the
    /// save experiment dialog.
    /// </summary>
    public class DlgSaveExperimentViewModel : WpfTools.MVVM.ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Plain auto-properties raise no property-changed events.
        /// </summary>
        public string SetupFileExtension { get; set; }

        public string ExpSetupDirectory { get; set; }

        public string ShortenedPathToExpSetup
        {
            // Recomputed on every read from ExpSetupDirectory, capped at 60 characters; changing
            // ExpSetupDirectory raises no change notification for this property, so bound views
            // may show stale text.
            get { return Branelor.Tools.StringTools.ShortenPathname(ExpSetupDirectory, 60); }
        }

        /// <summary>
        /// Gets or sets the base name of the file.
        /// </summary>
        public string BaseFileName { get; set; }

        /// <summary>
        /// Gets or sets the experiment description.
        /// </summary>
        public string Description { get; set; }
        #endregion
    }
}
