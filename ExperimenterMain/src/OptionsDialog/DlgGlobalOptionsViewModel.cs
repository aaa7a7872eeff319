/*
 * Turns the stored stimulator mode into two radio pairs: single versus multi instance, and first
 * versus second SCU instance. scuStimulatorMode keeps the SCU choice, and
 * effectiveScuStimulatorMode is the value to save. The saved value is SingleMeaInstance in single
 * mode and the SCU choice in multi mode. Each setter selects its own option whatever value it
 * receives, then raises the change for its partner button so both stay in step.
 */
namespace ExperimenterMain.OptionsDialog {
    public class DlgGlobalOptionsViewModel : WpfTools.MVVM.ViewModelBase {

        private const int SingleMeaInstance = 0;
        private const int MultiMeaFirstInstance = 1;
        private const int MultiMeaSecondInstance = 2;

        #region Fields
        private bool isMultiInstanceMode;
        private int scuStimulatorMode;
        private int effectiveScuStimulatorMode;
        private bool isTestMode;
        #endregion

        public DlgGlobalOptionsViewModel(bool applicationSettingsIsMe2100MultiInstanceMode, int applicationSettingsScuStimulatorMode, 
                                         bool globalEnvironmentTestMode) {
            isMultiInstanceMode = applicationSettingsIsMe2100MultiInstanceMode;
            effectiveScuStimulatorMode = applicationSettingsScuStimulatorMode;
            // A stored single mode still preselects the first SCU option, e.g. 0 gives
            // scuStimulatorMode 1 and effective 0. Any value other than 0, 1 or 2 leaves
            // scuStimulatorMode at 0, so neither SCU button is checked.
            if (effectiveScuStimulatorMode == SingleMeaInstance) {
                scuStimulatorMode = MultiMeaFirstInstance;
            } else if (effectiveScuStimulatorMode == MultiMeaFirstInstance
                    || effectiveScuStimulatorMode == MultiMeaSecondInstance) {
                scuStimulatorMode = effectiveScuStimulatorMode;
            }
            
            isTestMode = globalEnvironmentTestMode;
        }

        public bool IsMultiInstanceMode {
            get {
                return isMultiInstanceMode;
            }
            set {
                isMultiInstanceMode = true;
                // Switching to multi instance restores the kept SCU choice as the value to save.
                effectiveScuStimulatorMode = scuStimulatorMode;
                OnChanged("IsSingleInstanceMode");
            }
        }

        public bool IsSingleInstanceMode {
            get {
                return !isMultiInstanceMode;
            }
            set {
                isMultiInstanceMode = false;
                // The SCU choice stays in scuStimulatorMode, so switching back to multi instance
                // restores it.
                effectiveScuStimulatorMode = SingleMeaInstance;
                OnChanged("IsMultiInstanceMode");           
            }
        }

        /// <summary>
        /// Separate auto-property; it neither reads nor changes the mode fields above.
        /// </summary>
        public int ScuStimulatorMode {
            get; set;
        }

        public bool IsScuMultiInstanceMode {
            get {
                return scuStimulatorMode == MultiMeaFirstInstance;
            }
            set {
                scuStimulatorMode = MultiMeaFirstInstance;
                // Updates the value to save only in multi instance mode; in single mode it stays
                // SingleMeaInstance.
                if (isMultiInstanceMode) {
                    effectiveScuStimulatorMode = MultiMeaFirstInstance;
                }
                OnChanged("IsScuFirstInstanceMode");
            }
        }

        public bool IsScuFirstInstanceMode {
            get {
                return scuStimulatorMode == MultiMeaSecondInstance;
            }
            set {
                scuStimulatorMode = MultiMeaSecondInstance;
                if (isMultiInstanceMode) {
                    effectiveScuStimulatorMode = MultiMeaSecondInstance;
                }
                OnChanged("IsScuMultiInstanceMode");
            }
        }

        /// <summary>
        /// Read-only; fixed at construction.
        /// </summary>
        public bool IsTestMode {
            get {
                return isTestMode;
            }
        }

        public int EffectiveScuStimulatorMode {
            get {
                return effectiveScuStimulatorMode;
            }
        }
    }
}
