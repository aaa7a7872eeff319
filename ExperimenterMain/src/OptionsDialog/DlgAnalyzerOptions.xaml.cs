/*
 * Holds the analyzer export file name base for the options dialog and rejects empty names. The
 * window closes with a true result on OK.
 */
using System;
using System.Windows;

namespace ExperimenterMain.OptionsDialog {
    class DlgAnalyzerOptionsViewModel : WpfTools.MVVM.ViewModelBase {
        
        private string analyzerExportFileNameBase;
        public string AnalyzerExportFileNameBase {
            get {
                return analyzerExportFileNameBase;
            }
            set {
                // Throws on null or empty input before storing, so the previous value stays.
                if (string.IsNullOrEmpty(value))
                    throw new ApplicationException("File name must not be empty");
                analyzerExportFileNameBase = value;
                OnChanged("AnalyzerExportFileNameBase");
            }
        }
        
        /// <summary>
        /// Goes through the setter, so an empty name in the settings makes construction throw.
        /// </summary>
        public DlgAnalyzerOptionsViewModel(ApplicationSettings TheSettings) {
            AnalyzerExportFileNameBase = TheSettings.AnalyzerExportFileNameBase;
        }

    }

    public partial class DlgAnalyzerOptions : Window {

        public DlgAnalyzerOptions() {
            InitializeComponent();
        }

        private void OnButtonOk_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }
    }

}
