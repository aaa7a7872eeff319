namespace AlnoTra.Common2100Stimulator
{
    using JaldeVia;
    using static AlnoTra.Common2100Stimulator.M2100StimulatorSettings;
    using WpfTools.MVVM;

    /// <summary>
    /// Base PellaRaViewModel
    /// </summary>
    /// <seealso cref="WpfTools.MVVM.ViewModelBase" />
    public abstract class M2100StimulatorViewModel : ViewModelBase
    {
        /// <summary>
        /// Null until a name is assigned; the getter then shows the fallback name instead.
        /// </summary>
        private string userDefinedInstrumentName;

        /// <summary>
        /// Gets or sets the name of the user defined instrument.
        /// </summary>
        /// <value>
        /// The name of the user defined instrument.
        /// </value>
        public string UserDefinedInstrumentName
        {
            // Readers never see null here: an unset or null-assigned name shows as "Stimulator",
            // so bindings need no null check.
            get => userDefinedInstrumentName ?? "Stimulator";
            set
            {
                // Assigning null is allowed and restores the fallback name on the next read.
                userDefinedInstrumentName = value;
                // Raised on every assignment, even when the value is unchanged, so bound views
                // refresh each time.
                OnChanged();
            }

        }

        /// <summary>
        /// The stim device name
        /// </summary>
        private string stimDeviceName;

        /// <summary>
        /// Gets the name of the stim device.
        /// </summary>
        /// <value>The name of the stim device.</value>
        public string StimDeviceName
        {
            // Unlike the instrument name, this has no fallback and returns null until it is set.
            get => stimDeviceName;
            set
            {
                stimDeviceName = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether [test mode enabled].
        /// </summary>
        /// <value><c>true</c> if [test mode enabled]; otherwise, <c>false</c>.</value>
        public abstract bool TestModeEnabled { get; set; }

        /// <summary>
        /// The electrode view height
        /// </summary>
        private int electrodeViewHeight;
        /// <summary>
        /// Gets or sets the height of the electrode view.
        /// </summary>
        /// <value>
        /// The height of the electrode view.
        /// </value>
        public int ElectrodeViewHeight
        {
            // No range check is made; zero or negative sizes are passed to the view as they are.
            get => electrodeViewHeight;
            set
            {
                electrodeViewHeight = value;
                // Change notification lets the electrode view resize as soon as a new height is
                // set.
                OnChanged();
            }
        }

        /// <summary>
        /// The electrode view width
        /// </summary>
        private int electrodeViewWidth;
        /// <summary>
        /// Gets or sets the width of the electrode view.
        /// </summary>
        /// <value>
        /// The width of the electrode view.
        /// </value>
        public int ElectrodeViewWidth
        {
            get => electrodeViewWidth;
            set
            {
                electrodeViewWidth = value;
                // Change notification lets the electrode view resize as soon as a new width is
                // set.
                OnChanged();

            }
        }

        /// <summary>
        /// Gets or sets the no blanking checkbox state.
        /// </summary>
        /// <value><c>true</c> if [Stimulation Blanking]; otherwise, <c>false</c>.</value>
        public abstract bool CheckBoxNoBlankingChecked { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="M2100StimulatorViewModel"/> class.
        /// </summary>
        protected M2100StimulatorViewModel()
        {

        }

    }
}
