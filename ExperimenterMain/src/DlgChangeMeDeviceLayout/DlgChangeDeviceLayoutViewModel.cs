/*
 * Holds the single layout choice that the device layout dialog binds to.
 */
namespace ExperimenterMain.DlgChangeMeDeviceLayout {
    public class DlgChangeDeviceLayoutViewModel : WpfTools.MVVM.ViewModelBase {
        public bool IsLinearLayout { get; set; }
    }
}
