using System.Windows;
using AlnoTra.Common2100Stimulator;

namespace AlnoTra.FenriDex
{
    /// <summary>
    /// Implementation of ME2100ScuStimulatorViewModel. Contains implementation for ME2100ScuStimulatorUI properties.
    /// </summary>
    public class ME2100ScuStimulatorViewModel : M2100StimulatorViewModel
    {
        #region Public-Attributes
        public override bool TestModeEnabled
        {
            get => m_testModeEnabled;

            set
            {
                m_testModeEnabled = value;
                // Hidden rather than Collapsed, so the checkbox keeps its layout space when test
                // mode is off.
                CheckBoxNoBlankingVisibility = m_testModeEnabled ? Visibility.Visible : Visibility.Hidden;
                OnChanged(nameof(CheckBoxNoBlankingVisibility));
                OnChanged(nameof(TestModeEnabled));
            }
        }

        public override bool CheckBoxNoBlankingChecked
        {
            get => m_checkBoxNoBlankingChecked;

            set
            {
                // No change notification is raised here, unlike TestModeEnabled, so bound views
                // are not told when this value is set in code.
                m_checkBoxNoBlankingChecked = value;
            }
        }
        #endregion Public-Attributes

        #region Public-Properties
        /// <summary>
        /// Starts as Visible, the enum default, until TestModeEnabled is first set; setting
        /// TestModeEnabled raises its change notification.
        /// </summary>
        public Visibility CheckBoxNoBlankingVisibility { get; private set; }
        #endregion Public-Properties

        #region Private-Attributes
        private bool m_testModeEnabled;

        private bool m_checkBoxNoBlankingChecked;
        #endregion Private-Attributes
    }
}
