using System.IO;
using System.Text;

namespace Branelor.Tools
{
    /// <summary>
    /// A series of functions for various string needs. Branelor.FormsTools.StringTools.PathShorten
    /// shortens a path to a width in pixels of a Windows Forms font; ShortenPathname does the same to
    /// a number of characters, for texts shown in WPF views.
    /// </summary>
    public static class StringTools
    {
        /// <summary>
        /// Shortens a path to at most <paramref name="maxLength"/> characters by replacing folders in
        /// its middle with "...": the first folders are kept as long as they fit, the file or last folder
        /// name always. If even "first\...\last" does not fit, only the last name is returned.
        /// </summary>
        public static string ShortenPathname(string path, int maxLength)
        {
            if (string.IsNullOrEmpty(path) || path.Length <= maxLength)
            {
                return path;
            }

            char separator = path.IndexOf('\\') >= 0 ? '\\' : '/';
            string[] folders = path.Split(separator);
            string targetString = folders[folders.Length - 1];
            string ellipsis = "..." + separator;

            if ((folders[0] + separator + ellipsis + targetString).Length > maxLength)
            {
                return targetString;
            }

            var displayString = new StringBuilder(path.Length);
            string result = string.Empty;
            for (int index = 0; index < folders.Length - 1; index++)
            {
                displayString.Append(folders[index]).Append(separator);
                string candidate = displayString + ellipsis + targetString;
                if (candidate.Length > maxLength)
                {
                    break;
                }

                result = candidate;
            }

            return result;
        }

        /// <summary>
        /// Cuts a text to at most <paramref name="maxLength"/> characters, ending it with "..." if it was cut.
        /// </summary>
        public static string TruncateWithEllipses(string text, int maxLength)
        {
            if (string.IsNullOrEmpty(text) || text.Length <= maxLength)
            {
                return text;
            }

            return maxLength <= 3 ? text.Substring(0, maxLength) : text.Substring(0, maxLength - 3) + "...";
        }

        /// <summary>
        /// True if the text holds a character that a file name must not hold.
        /// </summary>
        public static bool ContainsInvalidFileChars(string fileName)
        {
            return fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0;
        }

        /// <summary>
        /// Replaces each character that a file name must not hold by <paramref name="replacement"/>.
        /// </summary>
        public static string ReplaceInvalidFileChars(string fileName, char replacement)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, replacement);
            }

            return fileName;
        }
    }
}
