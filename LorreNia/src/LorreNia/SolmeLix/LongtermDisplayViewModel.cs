/*
 * Wraps the nested long-term display view model. It forwards layout changes, data packets and
 * clearing to that view model. It also exposes the sample frequency, the user-defined name and an
 * enabled flag, and the name and flag raise change notifications when set.
 */
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.LongtermDisplayDisplay;
using WpfTools.MVVM;

namespace LorreNia.SolmeLix
{
    public class LongtermDisplayViewModel : ViewModelBase
    {
        #region MEMBERS
        private bool m_IsEnabled = false;
        private string m_UserDefinedInstrumentName;
        private LongtermDisplayDisplayViewModel m_LongtermDisplayDisplayViewModel;
        #endregion
        #region CONSTRUCTION

        public LongtermDisplayViewModel(LongtermDisplayDisplaySettings displayDisplaySettings)
        {
            LongtermDisplayDisplayViewModel = new LongtermDisplayDisplayViewModel(displayDisplaySettings);
            // The field is set directly, so the constructor raises no IsEnabled change
            // notification.
            m_IsEnabled = true;
        }
        #endregion

        #region PROPERTIES
        public LongtermDisplayDisplayViewModel LongtermDisplayDisplayViewModel    
        {
            get => m_LongtermDisplayDisplayViewModel;
            set => m_LongtermDisplayDisplayViewModel = value;
        }

        public decimal ElectrodeSampleFrequency
        {
            get
            {
                return LongtermDisplayDisplayViewModel.LongtermDisplayOverviewDisplayViewModel.ElectrodeSampleFrequency;
            }
            // The setter writes the value to both the overview and the zoom view model, while the
            // getter reads only the overview. The cast throws if the zoom view model is of another
            // type.
            set
            {
                LongtermDisplayDisplayViewModel.LongtermDisplayOverviewDisplayViewModel.ElectrodeSampleFrequency = value;
                ((LongtermTraceDisplayViewModel)LongtermDisplayDisplayViewModel.LongtermDisplayZoomViewModel).ElectrodeSampleFrequency = value;
            }
        }

        public string UserDefinedInstrumentName
        {
            get
            {
                // A null name is returned as an empty string, so bindings never receive null.
                if (m_UserDefinedInstrumentName == null)
                {
                    return "";
                }
                else
                {
                    return m_UserDefinedInstrumentName;
                }
            }
            set
            {

                m_UserDefinedInstrumentName = value;
                OnChanged("UserDefinedInstrumentName");
            }
        }

        public bool IsEnabled
        {
            get { return m_IsEnabled; }
            set
            {
                m_IsEnabled = value;
                OnChanged("IsEnabled");
            }
        }

        #endregion

        #region METHODS
        public void SetLayout(bool reinitialize, int arrayIndex, string arrayName, MeaLayout meaLayout)
        {
                // arrayName is not passed on; only the flag, the index and the layout reach the
                // display view model.
                LongtermDisplayDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
        }

        public void AddData(RawDataPacket<int> dataPacket)
        {
                  LongtermDisplayDisplayViewModel.AppendData(dataPacket);
        }

        public void ClearData()
        {
            LongtermDisplayDisplayViewModel.ClearData();
        }

        #endregion     
    }
}
