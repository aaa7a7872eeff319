/*
 * Presents program identity strings for the about dialog; all four base values are plain settable
 * properties.
 */
namespace ExperimenterMain.AboutDialog
{
    internal class DlgAboutViewModel
    {
        public string AboutProgramName => $"About {ProgramName}";

        public string ProgramNameFull
        {
            get
            {
                // Returns only the name when Edition is null or empty, otherwise
                // "Name\n(Edition)", which shows the edition on a second line.
                if (string.IsNullOrEmpty(Edition))
                {
                    return ProgramName;
                }
                else
                {
                    return $"{ProgramName}\n({Edition})";
                }
            }
        }

        public string ProgramName { get; set; }

        public string Edition { get; set; }

        public string ProgramVersion { get; set; }

        public string ProcessorArchitecture { get; set; }
    }
}
