/*
 * Keeps the headstage dialog's two mode flags and raises change notices so the bound controls
 * follow. Clearing multi-headstage also clears multi-well through its setter, so the view sees
 * both changes.
 */
namespace ExperimenterMain.DlgChangeW2100HeadstageMode {
    class DlgChangeW2100HeadstageModeViewModel : WpfTools.MVVM.ViewModelBase {
        private bool isMultiHeadstageMode;
        private bool isMultiWellMode;
        public bool IsMultiHeadstageMode {
            get {
                return isMultiHeadstageMode;
            }
            set {
                isMultiHeadstageMode = value;
                OnChanged("IsMultiHeadstageMode");
                // Goes through the IsMultiWellMode setter rather than the field, so the cleared
                // well flag is also announced.
                if (!isMultiHeadstageMode)
                    IsMultiWellMode = false;
            }
        }
        public bool IsMultiWellMode {
            get {
                return isMultiWellMode;
            }
            set {
                isMultiWellMode = value;
                OnChanged("IsMultiWellMode");
            }
        }

        /// <summary>
        /// Writes the fields directly, so construction raises no notices and does not apply the
        /// headstage-to-well rule.
        /// </summary>
        public DlgChangeW2100HeadstageModeViewModel(bool isMultiHeadstageMode, bool isMultiWellMode) {
            this.isMultiHeadstageMode = isMultiHeadstageMode;
            this.isMultiWellMode = isMultiWellMode;
        }
    }
}
