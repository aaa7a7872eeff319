using System.Windows;

namespace WpfTools
{
    /// <summary>
    /// The program's standard message boxes for errors, warnings and questions.
    /// </summary>
    public static class StandardMessageBoxes
    {
        public static void DisplayStandardErrorMessage(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void DisplayStandardWarningMessage(string message)
        {
            MessageBox.Show(message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Asks a yes/no question; <paramref name="defaultResult"/> is the answer preselected in the box.
        /// </summary>
        public static MessageBoxResult DisplayStandardYesNoQuestion(string message, MessageBoxResult defaultResult)
        {
            return MessageBox.Show(message, "Question", MessageBoxButton.YesNo, MessageBoxImage.Question, defaultResult);
        }
    }
}
