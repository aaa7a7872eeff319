/*
 * Serves as the view model behind the spike detector panel, linking a spike detector's settings to
 * its raw-data trace display and its spike cutout display. Thresholds are stored per channel in
 * the detector parameter dictionaries and exposed only for the channel focused in the raw-data
 * display. Focus and threshold changes raised by that display are copied into the dictionaries and
 * re-announced here. Acquisition state is pushed down to the layout and display view models, and
 * the button commands forward to the detector, cast to the LorreNia.SyleRex type aliased above.
 */
using System.Collections.Generic;
using System.ComponentModel;
using CommonInstruments.CommonSpikeDetector;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay.CutoutDisplay;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay.SpikeTsDisplay;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using BranelorUserControls;
using SpikeDetector = LorreNia.SyleRex.SpikeDetector;

internal class SpikeDetectorPanelViewModel : SpikeDetectorViewModelBase
{
    #region Fields

    private RawDataSpikeTsDisplayViewModel rawDataSpikeTsDisplayViewModel;

    /// <summary>
    /// Backing value that the setter reads to detect the change from stopped to running.
    /// </summary>
    private bool isDataAcquisitionRunning;

    private SpikeCutoutDisplayViewModel spikeCutoutDisplayViewModel;

    #endregion

    #region Properties

    public RawDataSpikeTsDisplayViewModel RawDataSpikeTsDisplayVm => this.rawDataSpikeTsDisplayViewModel;

    public SpikeCutoutDisplayViewModel SpikeCutoutDisplayVM => this.spikeCutoutDisplayViewModel;

    /// <summary>
    /// Text for the focused channel's rising threshold, rounded to one decimal with banker's
    /// rounding and formatted with the current culture, so 12.25 shows as "12.2" and 12.35 as
    /// "12.4".
    /// </summary>
    public override string RisingThresholdValue
    {
        get
        {
            if (this.rawDataSpikeTsDisplayViewModel.FocusedChannel != null 
                && this.DetectorParameter.RisingThresholdValue.ContainsKey(
                    this.rawDataSpikeTsDisplayViewModel.FocusedChannel.Value))
            {
                return System.Math.Round(
                        this.DetectorParameter.RisingThresholdValue[this.rawDataSpikeTsDisplayViewModel.FocusedChannel.Value], 1)
                    .ToString();
            }

            // Returned both when nothing is focused and when the focused channel has no rising
            // entry.
            return string.Empty;
        }
    }

    public override string FallingThresholdValue
    {
        get
        {
            if (this.rawDataSpikeTsDisplayViewModel.FocusedChannel != null 
                && this.DetectorParameter.FallingThresholdValue.ContainsKey(
                    this.rawDataSpikeTsDisplayViewModel.FocusedChannel.Value))
            {
                return System.Math.Round(
                    this.DetectorParameter.FallingThresholdValue[this.rawDataSpikeTsDisplayViewModel.FocusedChannel.Value], 1)
                    .ToString();
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// Unrounded rising threshold of the focused channel for editing; it reads as 0 when no channel
    /// is focused or that channel has no entry.
    /// </summary>
    public decimal RisingManualThreshold
    {
        get
        {
            if (this.rawDataSpikeTsDisplayViewModel.FocusedChannel != null 
                && this.DetectorParameter.RisingThresholdValue.ContainsKey(
                    this.rawDataSpikeTsDisplayViewModel.FocusedChannel.Value))
            {
                return this.DetectorParameter.RisingThresholdValue[this.rawDataSpikeTsDisplayViewModel.FocusedChannel.Value];
            }

            return 0;
        }

        // Writes are dropped without notification when there is no focused channel or no existing
        // entry, so a set never adds a key to the dictionary.
        set
        {
            if (this.rawDataSpikeTsDisplayViewModel.FocusedChannel != null 
                && this.DetectorParameter.RisingThresholdValue.ContainsKey(
                    this.rawDataSpikeTsDisplayViewModel.FocusedChannel.Value))
            {
                this.DetectorParameter.RisingThresholdValue[this.rawDataSpikeTsDisplayViewModel.FocusedChannel.Value] = value;

                this.OnChanged(nameof(this.RisingManualThreshold));
                this.RefreshGui();
            }
        }
    }

    /// <summary>
    /// Falling counterpart of RisingManualThreshold, with the same zero default and the same
    /// ignored writes.
    /// </summary>
    public decimal FallingManualThreshold
    {
        get
        {
            if (this.rawDataSpikeTsDisplayViewModel.FocusedChannel != null 
                && this.DetectorParameter.FallingThresholdValue.ContainsKey(
                    this.rawDataSpikeTsDisplayViewModel.FocusedChannel.Value))
            {
                return this.DetectorParameter.FallingThresholdValue[
                    this.rawDataSpikeTsDisplayViewModel.FocusedChannel.Value];
            }

            return 0;
        }

        set
        {
            if (this.rawDataSpikeTsDisplayViewModel.FocusedChannel != null 
                && this.DetectorParameter.FallingThresholdValue.ContainsKey(
                    this.rawDataSpikeTsDisplayViewModel.FocusedChannel.Value))
            {
                this.DetectorParameter.FallingThresholdValue[this.rawDataSpikeTsDisplayViewModel.FocusedChannel.Value] = value;

                this.OnChanged(nameof(this.FallingManualThreshold));
                this.RefreshGui();
            }
        }
    }

    public bool IsDataAcquisitionRunning
    {
        get
        {
            return this.isDataAcquisitionRunning;
        }

        set
        {
            // Cutouts are cleared only on a stopped-to-running change; setting true again while
            // running, or setting false, keeps the collected data.
            if (!this.isDataAcquisitionRunning && value)
            {
                this.spikeCutoutDisplayViewModel?.ClearAllData();
            }

            this.isDataAcquisitionRunning = value;

            // The array layout can be edited only while acquisition is stopped.
            this.MultiwellLayoutViewModel.IsArrayLayoutEnabled = !value;

            if (this.rawDataSpikeTsDisplayViewModel != null)
            {
                this.rawDataSpikeTsDisplayViewModel.IsDataAcquisitionRunning = value;
            }

            this.OnChanged(nameof(this.IsDataAcquisitionRunning));
        }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Delegates with a null detector, giving a panel built on default display settings.
    /// </summary>
    public SpikeDetectorPanelViewModel()
        : this(null)
    {
    }

    public SpikeDetectorPanelViewModel(SpikeDetector detector)
    {
        this.AvailableDetectionTypes = new List<DetectionType>
                                           {
                                               DetectionType.ManualThreshold,
                                               DetectionType.Slope,
                                               DetectionType.Threshold
                                           };

        // Without a detector, both display view models get fresh default settings and the raw-data
        // view model gets no owner. No property-changed or channel-button handlers are attached
        // here.
        if (detector == null)
        {
            this.rawDataSpikeTsDisplayViewModel =
                new RawDataSpikeTsDisplayViewModel(new RawDataSpikeTsDisplaySetting(), null);
            
            this.spikeCutoutDisplayViewModel = new SpikeCutoutDisplayViewModel(new SpikeCutoutDisplaySettings());
            this.userDefinedInstrumentName = "Spike Detector";
        }
        else
        {
            this.spikeDetector = detector;
            // With a detector, the display view models are built on the detector's own stored
            // settings objects, and this instance is passed as the raw-data view model's owner.
            this.rawDataSpikeTsDisplayViewModel = new RawDataSpikeTsDisplayViewModel(
                detector.SpikeDetectorSettings.SpikeDetectorDisplaySettings.RawDataSpikeTsDisplaySetting,
                this);
            
            // Focus and threshold changes in the raw-data display reach the detector parameters
            // through this subscription.
            this.rawDataSpikeTsDisplayViewModel.PropertyChanged += this.RawDataSpikeTsDisplayViewModel_PropertyChanged;

            this.MultiwellLayoutViewModel = new MultiwellLayoutViewModel(detector.SpikeDetectorSettings.MultiwellLayoutSettings);
            this.MultiwellLayoutViewModel.EvtChannelButtonChanged += this.OnEvtChannelButtonChanged;
            this.spikeCutoutDisplayViewModel = new SpikeCutoutDisplayViewModel(detector.SpikeDetectorSettings.SpikeDetectorDisplaySettings.SpikeCutoutDisplaySettings);
        }

        if (detector != null)
        {
            // Stores the cutout view model's DisplaySettings object back into the detector
            // settings, so the detector holds the same object that view model exposes.
            detector.SpikeDetectorSettings.SpikeDetectorDisplaySettings.SpikeCutoutDisplaySettings =
                this.spikeCutoutDisplayViewModel.DisplaySettings;
        }

        this.spikeDetectorDisplayVMI = this.rawDataSpikeTsDisplayViewModel;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// A focus change re-announces all four threshold properties because each is read for the
    /// focused channel. A threshold change from the display is copied, as a decimal, into the
    /// focused channel's dictionary entry.
    /// </summary>
    private void RawDataSpikeTsDisplayViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {   
        if (e.PropertyName == nameof(this.rawDataSpikeTsDisplayViewModel.FocusedChannel))
        {
            this.OnChanged(nameof(this.RisingThresholdValue));
            this.OnChanged(nameof(this.FallingThresholdValue));
            this.OnChanged(nameof(this.RisingManualThreshold));
            this.OnChanged(nameof(this.FallingManualThreshold));
        }
        else if (e.PropertyName == nameof(this.rawDataSpikeTsDisplayViewModel.RisingSpikeThreshold)
                 && this.rawDataSpikeTsDisplayViewModel.FocusedChannel != null 
                 && this.DetectorParameter.RisingThresholdValue.ContainsKey((int)this.rawDataSpikeTsDisplayViewModel.FocusedChannel))
        {
            // Only an existing entry is overwritten; with no focus or no entry, the display's
            // value is not stored.
            this.DetectorParameter.RisingThresholdValue[
                (int)this.rawDataSpikeTsDisplayViewModel.FocusedChannel] =
                (decimal)this.rawDataSpikeTsDisplayViewModel.RisingSpikeThreshold;
            
            this.OnChanged(nameof(this.RisingThresholdValue));
            this.OnChanged(nameof(this.RisingManualThreshold));
        }
        else if (e.PropertyName == nameof(this.RawDataSpikeTsDisplayVm.FallingSpikeThreshold)
                 && this.rawDataSpikeTsDisplayViewModel.FocusedChannel != null 
                 && this.DetectorParameter.FallingThresholdValue.ContainsKey((int)this.rawDataSpikeTsDisplayViewModel.FocusedChannel))
        {
            this.DetectorParameter.FallingThresholdValue[
                (int)this.rawDataSpikeTsDisplayViewModel.FocusedChannel] =
                (decimal)this.rawDataSpikeTsDisplayViewModel.FallingSpikeThreshold;
            
            this.OnChanged(nameof(this.FallingThresholdValue));
            this.OnChanged(nameof(this.FallingManualThreshold));
        }
        else if (e.PropertyName == nameof(this.rawDataSpikeTsDisplayViewModel.ShowDrawnSpikeOverview))
        {
            // Re-raises the display's ShowDrawnSpikeOverview change under the same property name
            // on this view model.
            this.OnChanged(nameof(this.rawDataSpikeTsDisplayViewModel.ShowDrawnSpikeOverview));
        }
    }

    private void OnEvtChannelButtonChanged(ButtonChangedEventArgs obj)
    {
        // Any button state other than Enabled deselects the channel, which is identified by the
        // event's hardware ID.
        this.spikeDetector.UpdateChannelSelected(obj.HardwareID, obj.ButtonState == ButtonPanelItem.EnMeaButtonState.Enabled);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Runs the detector's apply-to-all step first, then recalculates its absolute thresholds with
    /// true.
    /// </summary>
    public void ApplySelectedDetectorToAllArrays()
    {
        this.spikeDetector.ApplySelectedSpikeDetectorToAllArrays();
        ((SpikeDetector)this.spikeDetector).ReCalcAbsoluteThresholds(true);
    }

    public override void ThemeChanged(Theme oldTheme, Theme newTheme)
    {
        // The null checks make this a no-op until both the raw-data view model and its view exist.
        this.rawDataSpikeTsDisplayViewModel?.SpikeDetectorDisplayView?.CompleteRedraw();
    }

    /// <summary>
    /// Passes the focused channel's manual thresholds to the detector; with no focused channel or
    /// no entries, both arguments are 0.
    /// </summary>
    public void ApplyAbsoluteThresholds()
    {
        ((SpikeDetector)this.spikeDetector).ApplyAbsoluteThreshold(this.RisingManualThreshold, this.FallingManualThreshold);
    }

    #endregion
}
