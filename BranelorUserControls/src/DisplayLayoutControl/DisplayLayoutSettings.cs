using System.Collections.Generic;
using System.Linq;

namespace BranelorUserControls.DisplayLayoutControl
{
    /// <summary>
    /// A display layout the user defined: rows and columns and what each cell shows. Valid once it
    /// was defined; layouts are saved as files with <see cref="FileExtension"/>.
    /// </summary>
    public class DisplayLayoutSettings
    {
        public const string FileExtension = "mdl";

        public bool Valid { get; set; }

        public int Rows { get; set; }

        public int Columns { get; set; }

        public List<DisplayLayoutItem> DisplayLayoutItems { get; set; } = new List<DisplayLayoutItem>();

        public DisplayLayoutSettings Copy()
        {
            var copy = new DisplayLayoutSettings();
            copy.Copy(this);
            return copy;
        }

        /// <summary>
        /// Takes the values of <paramref name="other"/>.
        /// </summary>
        public void Copy(DisplayLayoutSettings other)
        {
            Valid = other.Valid;
            Rows = other.Rows;
            Columns = other.Columns;
            DisplayLayoutItems = other.DisplayLayoutItems.Select(item => item.Copy()).ToList();
        }
    }
}
