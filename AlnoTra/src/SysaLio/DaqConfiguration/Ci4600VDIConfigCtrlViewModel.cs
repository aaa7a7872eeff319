/*
 * Holds the state and commands behind the Ci4600VDI configuration control: bandwidth and DSP
 * high-pass filter choices, impedance measurement, register reads and writes, amplifier settling
 * and a diagnostic mode. Each command ends in a call on branelorDataSource.Ci4600VDI, using values
 * the view has bound into this view model's properties. Every command's can-execute test is false
 * while data acquisition runs. Neither constructor fills the option lists, so
 * InitializeParameters(Ci4600VDI) must run before SetHardwareDefaultValues reads LowerBwCutoff.
 * Channel button changes from the multiwell panel are passed straight on to dataAcquisition.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using BranelorUserControls;
using WpfTools.MVVM;
using JaldeVia;
using Branelor.MeaConfigurations;

namespace AlnoTra.SysaLio.DaqConfiguration
{
    public class Ci4600VDIConfigCtrlViewModel : DaqViewModel
    {
        #region Fields

        /// <summary>
        /// Read-only once the constructor sets it; only DiagnosticModeVisibility reads it.
        /// </summary>
        private readonly bool _debugMode;
        private bool _isDataAcquisitionRunning;
        private bool _isDaqConnected;

        private UInt16 _intanRegAddress;
        private Int32 _impedanceValue;

        private ICommand _cmdSetBw;
        private ICommand _cmdSetHpf;
        private ICommand _cmdStartImpedanceMeasurement;
        private ICommand _cmdGetImpedance;
        private ICommand _cmdAmplifierSettle;
        private ICommand _cmdGetRegisterValue;
        private ICommand _cmdSetRegisterValue;
        private ICommand _cmdSetDiagnosticMode;

        /// <summary>
        /// Option lists taken from branelorDataSource.Ci4600VDI. The Index fields below are
        /// positions in these lists, and it is those positions, not the listed values, that are
        /// sent to the device.
        /// </summary>
        private List<decimal> _lowerBwCutoff;
        private List<decimal> _upperBwCutoff;
        private List<string> _dspHpfList;

        private int _indexLowerBw;
        private int _indexUpperBw;
        private int _indexDspHpf;

        /// <summary>
        /// Comma-separated integers typed by the user, parsed by ParseImpedanceMeasureParams when a
        /// measurement starts.
        /// </summary>
        private string _impMeasurementParams;
        private int _impedanceMeasureChannel;

        /// <summary>
        /// Chip and value for register access: the read passes the chip, but the write sends only
        /// the address and the value.
        /// </summary>
        private UInt16 _intanRegChip;
        private Int32 _intanRegValue;

        #endregion

        #region CallBacks


        /// <summary>
        /// Each command is created once in InitializeParameters(). These setters raise no change
        /// notification, so replacing a command later does not notify the view.
        /// </summary>
        public ICommand CmdSetBw
        {
            get { return _cmdSetBw; }
            set { _cmdSetBw = value; }
        }
        public ICommand CmdSetHpf
        {
            get { return _cmdSetHpf; }
            set { _cmdSetHpf = value; }
        }
        public ICommand CmdStartImpedanceMeasurement
        {
            get { return _cmdStartImpedanceMeasurement; }
            set { _cmdStartImpedanceMeasurement = value; }
        }
        public ICommand CmdGetImpedance
        {
            get { return _cmdGetImpedance; }
            set { _cmdGetImpedance = value; }
        }
        public ICommand CmdAmplifierSettle
        {
            get { return _cmdAmplifierSettle; }
            set { _cmdAmplifierSettle = value; }
        }

        public ICommand CmdGetRegisterValue
        {
            get { return _cmdGetRegisterValue; }
            set { _cmdGetRegisterValue = value; }
        }

        public ICommand CmdSetRegisterValue
        {
            get { return _cmdSetRegisterValue; }
            set { _cmdSetRegisterValue = value; }
        }
        
        public ICommand CmdSetDiagnosticMode
        {
            get { return _cmdSetDiagnosticMode; }
            set { _cmdSetDiagnosticMode = value; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The list setters raise no notification, so SetNewDspHpfList raises it itself after
        /// replacing DspHpfList.
        /// </summary>
        public List<decimal> LowerBwCutoff
        {
            get { return _lowerBwCutoff;  }
            set { _lowerBwCutoff = value; }
        }
        public List<decimal> UpperBwCutoff
        {
            get { return _upperBwCutoff;  }
            set { _upperBwCutoff = value; }
        }
        public List<string> DspHpfList
        {
            get { return _dspHpfList;  }
            set { _dspHpfList = value; }
        }
        
        /// <summary>
        /// These index setters raise no change notification, so code that changes them, such as
        /// SetHardwareDefaultValues, must call OnChanged by name afterwards.
        /// </summary>
        public  int IndexLowerBw
        {
            get { return _indexLowerBw; }
            set { _indexLowerBw = value; }
        }
        public int IndexUpperBw
        {
            get { return _indexUpperBw; }
            set { _indexUpperBw = value; }
        }
        public int IndexDspHpf
        {
            get { return _indexDspHpf; }
            set { _indexDspHpf = value; }
        }
        
        public string ImpMeasurementParams
        {
            get { return _impMeasurementParams;  }
            set { _impMeasurementParams = value; }
        }
        
        public Int32 ImpedanceMeasureChannel
        {
            get { return _impedanceMeasureChannel;  }
            set { _impedanceMeasureChannel = value; }
        }

        public Int32 ImpedanceValue
        {
            get { return _impedanceValue; }
            set {
                _impedanceValue = value;
                OnChanged("ImpedanceValue");
            }
        }

        /// <summary>
        /// Unlike IntanRegAddress and IntanRegValue, this setter raises no change notification.
        /// </summary>
        public UInt16 IntanRegChip
        {
            get { return _intanRegChip; }
            set { _intanRegChip = value; }
        }

        public UInt16 IntanRegAddress
        {
            get { return _intanRegAddress; }
            set { _intanRegAddress = value; OnChanged("IntanRegAddress"); }
        }

        public Int32 IntanRegValue
        {
            get { return _intanRegValue; }
            set { _intanRegValue = value; OnChanged("IntanRegValue"); }
        }

        /// <summary>
        /// Setting this also disables the multiwell button panel while acquisition runs and
        /// re-enables it when acquisition stops; ButtonCanExecute reads the same flag.
        /// </summary>
        public override bool IsDataAcquisitionRunning
        {
            get { return _isDataAcquisitionRunning; }
            set
            {
                _isDataAcquisitionRunning = value;
                MultiwellButtonPanelViewModel.IsEnabled = !value;
                OnChanged("IsDataAcquisitionRunning");
            }
        }

        public override bool IsDataAcquisitionConnected
        {
            get { return _isDaqConnected; }
            set { _isDaqConnected = value; OnChanged("IsDataAcquisitionConnected"); }
        }
        
        /// <summary>
        /// Fixed to Disabled and Enabled in InitializeParameters(); OnSetDiagnosticMode maps the
        /// selected string to a byte.
        /// </summary>
        public List<string> DiagnosticModeStrings { get; private set; }
        public string SelectedDiagnosticMode { get; set; }

        public Visibility DiagnosticModeVisibility
        {
            get
            {
                return _debugMode == false ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves _debugMode false, so DiagnosticModeVisibility is Collapsed for instances built
        /// this way.
        /// </summary>
        public Ci4600VDIConfigCtrlViewModel() : base()
        {            
            InitializeParameters();
        }

        public Ci4600VDIConfigCtrlViewModel(DataSource ds, DataAcquisition dataAcquisition, DataAcquisitionSettings dataAcquisitionSettings, MeaLayout meaLayout, bool debugMode)
            : base(ds, dataAcquisition, dataAcquisitionSettings, meaLayout)
        {
            _debugMode = debugMode;
            InitializeParameters();
        }

        #endregion
        /// <summary>
        /// The argument is unused; the lists come from branelorDataSource, which must already be
        /// set.
        /// </summary>
        public void InitializeParameters(Ci4600VDI ci4600VDI)
        {
            LowerBwCutoff = branelorDataSource.Ci4600VDI.LowerBwFreq;
            UpperBwCutoff = branelorDataSource.Ci4600VDI.UpperBwFreq;
            DspHpfList = branelorDataSource.Ci4600VDI.DspHpfValues;            
        }

        public void SetHardwareDefaultValues()
        {
            // Defaults are the last lower-cutoff entry, the first upper-cutoff entry and the first
            // HPF entry. With five lower cutoffs this sends SetBw(4, 0) and SetDspHpf(0). An empty
            // LowerBwCutoff gives index -1, and a null one throws.
            int i = LowerBwCutoff.Count - 1;
            int j = 0;
            int k = 0;

            branelorDataSource.Ci4600VDI.SetBw(i, j);
            branelorDataSource.Ci4600VDI.SetDspHpf(k);
            IndexLowerBw = i;
            IndexUpperBw = j;
            IndexDspHpf = k;

            // Needed because the Index setters are silent; without these calls the view would keep
            // showing the old positions.
            OnChanged("IndexLowerBw");
            OnChanged("IndexUpperBw");
            OnChanged("IndexDspHpf");
        }

        /// <summary>
        /// Refetches DspHpfValues from the device and raises the notification that the DspHpfList
        /// setter does not; IndexDspHpf is left unchanged.
        /// </summary>
        public void SetNewDspHpfList()
        {
            DspHpfList = branelorDataSource.Ci4600VDI.DspHpfValues;
            OnChanged("DspHpfList");
        }

        private void InitializeParameters()
        {          
            // Prepares the multiwell panel view model and enables it; IsDataAcquisitionRunning
            // later toggles IsEnabled.
            InitMultiwellButtonPanelVM();
            MultiwellButtonPanelViewModel.IsEnabled = true;
        
            // All eight commands share ButtonCanExecute, so they can run only while acquisition is
            // not running. Each handler ignores the argument passed by the view.
            CmdSetBw                   = new ActionCommand((arg) => OnSetBw(arg), (arg) => ButtonCanExecute(arg));
            CmdSetHpf                  = new ActionCommand((arg) => OnSetDspHpf(arg), (arg) => ButtonCanExecute(arg));
            CmdStartImpedanceMeasurement = new ActionCommand((arg) => OnStartImpedanceMeasurement(arg), (arg) => ButtonCanExecute(arg));
            CmdGetImpedance            = new ActionCommand((arg) => OnGetImpedance(arg), (arg) => ButtonCanExecute(arg));
            CmdAmplifierSettle         = new ActionCommand((arg) => OnAmplifierSettle(arg), (arg) => ButtonCanExecute(arg));
            CmdGetRegisterValue        = new ActionCommand((arg) => OnGetRegisterValue(arg), (arg) => ButtonCanExecute(arg));
            CmdSetRegisterValue        = new ActionCommand((arg) => OnSetRegisterValue(arg), (arg) => ButtonCanExecute(arg));
            CmdSetDiagnosticMode       = new ActionCommand((arg) => OnSetDiagnosticMode(arg), (arg) => ButtonCanExecute(arg));

            //hardcoded!
            DiagnosticModeStrings = new List<string>();
            DiagnosticModeStrings.Add("Disabled");
            DiagnosticModeStrings.Add("Enabled");
            
            // Starts at Disabled; OnSetDiagnosticMode compares against this same literal.
            SelectedDiagnosticMode = "Disabled";                

            // Empty text parses to no integers, so a measurement started without input passes null
            // to StartImpedanceMeasurement.
            ImpMeasurementParams = string.Empty;
        }

        #region Channel Selection

        protected override void HandleChannelSelection(ButtonChangedEventArgs args, int multiwellArrayIndex)
        {
            // The button's success flag is the acquisition's answer. StimActive means selected,
            // and every other button state means deselected.
            args.StateChangeSucceeded = dataAcquisition.UpdateChannelSelected(args.HardwareID, args.ButtonState == ButtonPanelItem.EnMeaButtonState.StimActive);
        }

        protected override void HandleSelectionOfManyChannels(List<ButtonChangedEventArgs> changedButtons)
        {
            // The whole batch is passed on at once; unlike the single-button case, no success flag
            // is set here.
            dataAcquisition.UpdateManyChannelsSelected(changedButtons);
        }

        #endregion

        #region Diagnostic Mode
        private void OnSetDiagnosticMode(object obj)
        {
            // Any value other than exactly Disabled, including null, maps to 1.
            byte modeToBeSet = (SelectedDiagnosticMode == "Disabled") ? (byte)0 : (byte)1;

            // Exceptions from the device call are caught and dropped, so the command returns
            // normally and the selected mode string stays as chosen.
            try 
	        {	        
    	        branelorDataSource.Ci4600VDI.SetDiagnosticMode(modeToBeSet);
    	    }
            catch(Exception)
            {
            }
        }
        #endregion

        #region IntanFPGAReg

        private void OnSetRegisterValue(object obj)
        {
            // Sends the bound address and value; nothing is read back, so IntanRegValue keeps the
            // typed value.
            branelorDataSource.Ci4600VDI.SetIntanRegValue(IntanRegAddress, IntanRegValue);
        }

        private void OnGetRegisterValue(object obj)
        {
            // The device returns a byte, so a read value is always 0 to 255 even though
            // IntanRegValue is Int32.
            byte data = branelorDataSource.Ci4600VDI.GetIntanRegValue(IntanRegChip, IntanRegAddress);
            // IntanRegValue raises a change notification, so the read value appears in the
            // text box.
            IntanRegValue = data;
        }
        #endregion

        #region Settling

        private void OnAmplifierSettle(object obj)
        {
            // Takes no values from the view model; only the can-execute guard applies.
            branelorDataSource.Ci4600VDI.AmpSettle();
        }

        #endregion

        #region Impedance Measurement

        private void OnGetImpedance(object obj)
        {
            // Reads the impedance for the bound channel; the setter's notification updates the
            // view.
            ImpedanceValue = branelorDataSource.Ci4600VDI.GetImpedance(ImpedanceMeasureChannel);
        }

        private void OnStartImpedanceMeasurement(object obj)
        {
            // parameters is null when ImpMeasurementParams holds no parseable integer.
            int[] parameters = ParseImpedanceMeasureParams();
            branelorDataSource.Ci4600VDI.StartImpedanceMeasurement(parameters);
        }

        private bool ButtonCanExecute(object arg)
        {
            return !IsDataAcquisitionRunning;            
        }
        #endregion

        #region Bw & Filter
        private void OnSetBw(Object obj)
        {
            // Sends the selected positions in LowerBwCutoff and UpperBwCutoff rather than the
            // decimal cutoff values.
            branelorDataSource.Ci4600VDI.SetBw(IndexLowerBw, IndexUpperBw);
        }
        
        private void OnSetDspHpf(Object obj)
        {
            // Likewise sends the position in DspHpfList, not the string.
            branelorDataSource.Ci4600VDI.SetDspHpf(IndexDspHpf);
        }
        #endregion
        
        //---------------------------------------------------
        #region private methods

        private int[] ParseImpedanceMeasureParams()
        {
            // Splits on commas and keeps every piece that int.TryParse accepts, so surrounding
            // spaces are allowed and invalid pieces are skipped. For example, "10, x,20" yields
            // [10, 20]. Text with no valid integer, including empty text, yields null rather than
            // an empty array.
            int     paramCount = 0;
            int     i          = 0;
            int     value;

            string[] stringArray = ImpMeasurementParams.Split(',');
            
            List<int> intList = new List<int>();

            for( i=0; i < stringArray.Length; ++i)
            {
                if( !int.TryParse(stringArray[i], out value) )
                { 
                    continue;
                }
                intList.Add(value);
                paramCount++;
            }
            
            // paramCount always equals intList.Count at this point.
            if(paramCount > 0)
            {
                return intList.ToArray();
            }

            return null;
        }
        #endregion

    }
}
