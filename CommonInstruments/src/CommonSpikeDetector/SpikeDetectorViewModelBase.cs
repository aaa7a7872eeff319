/*
 * Abstract WPF view model that exposes spike detector settings for data binding, one array at a
 * time. Most properties read and write the parameter object returned by
 * spikeDetector.GetDetectorSettings(SelectedArray), so SelectedArray decides which array's
 * settings every getter and setter touches. Times are stored as long values in thousandths and
 * shown divided by 1000. Setters that affect detection push the change back through
 * CalcAbsoluteThresholdsFromStatistics, UpdateSpikeDetectorSettings and RecalculateAndDrawSpikes,
 * and the detection-related ones also notify the display view model. The spikeDetector and
 * spikeDetectorDisplayVMI fields are dereferenced without checks and are never assigned here, so a
 * derived class has to set them before any bound property is read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using WpfTools.Binding;
using WpfTools.MVVM;
using System.Windows;
using BranelorDisplayControls;
using GalteLio;

namespace CommonInstruments.CommonSpikeDetector
{
    /// <summary>
    /// Implements IArraySpikeThresholds through the two explicit dictionary properties further
    /// down, because the public RisingThresholdValue and FallingThresholdValue names are already
    /// taken by abstract string properties.
    /// </summary>
    public abstract class SpikeDetectorViewModelBase : ViewModelBase, BranelorDisplayControls.SpikeDetectorOnlineDisplay.IArraySpikeThresholds 
    {
        /// <summary>
        /// Backing fields for the pre and post trigger slider limits; each setter below raises a
        /// change event, unlike the auto-property maximums.
        /// </summary>
        private decimal preTriggerIncrement;
        private decimal postTriggerIncrement;
        private decimal postTriggerMinimum;
        private decimal preTriggerMinimum;
        /// <summary>
        /// Source of all settings shown by this view model; per-array values come from
        /// GetDetectorSettings and shared ones from SpikeDetectorSettings.
        /// </summary>
        protected SpikeDetectorBase spikeDetector;

        //  the prefixed name which the user defined in the setup (defaults to Spike Detector)
        protected string userDefinedInstrumentName;
        /// <summary>
        /// Told about threshold detection changes by the Detection setter and RefreshGui, and asked
        /// to copy thresholds to the overview by RefreshGui.
        /// </summary>
        protected ISpikeDetectorDisplayViewModel spikeDetectorDisplayVMI;

        /// <summary>
        /// Range for manual threshold entry; stored and announced only, nothing here checks values
        /// against it.
        /// </summary>
        private decimal manualThresholdMaximum;
        private decimal manualThresholdMinimum;
        public abstract string RisingThresholdValue { get; }
        public abstract string FallingThresholdValue { get; }
        public abstract void ThemeChanged(NorneMex.Core.Instruments.Accessories.VisualAppearance.Theme oldTheme,
            NorneMex.Core.Instruments.Accessories.VisualAppearance.Theme newTheme);

        /// <summary>
        /// Passed to every CalcAbsoluteThresholdsFromStatistics call, so it needs a value before
        /// the std-dev or threshold setters run.
        /// </summary>
        public ElectrodeGains GainValues { get; set; }

        private bool notEstimatingStatisticalValues; //LED state values are inverted so that the false value is the active value and shows when busy

        /// <summary>
        /// EstimateLedOn has no setter or field of its own, so this setter raises its change event
        /// too; without that, bindings to EstimateLedOn would never refresh.
        /// </summary>
        public bool NotEstimatingStatisticalValues
        {
            get { return notEstimatingStatisticalValues; }
            set
            {
                // ugly but works - propagates 2 change events
                notEstimatingStatisticalValues = value;
                OnChanged("NotEstimatingStatisticalValues");
                OnChanged("EstimateLedOn");
            }
        }

        public bool EstimateLedOn // autoresponder based on NotEstimatingStatisticalValues
        {
            get
            {
                return !NotEstimatingStatisticalValues;
            }
        }


        public string UserDefinedInstrumentName
        {
            // A null name falls back to "Spike Detector"; an empty string is returned as it is.
            get { return userDefinedInstrumentName == null ? "Spike Detector" : userDefinedInstrumentName; }
            set { userDefinedInstrumentName = value; OnChanged("UserDefinedInstrumentName"); }
        }

        public BranelorUserControls.MultiwellLayoutViewModel MultiwellLayoutViewModel { get; set; }


        public List<DetectionType> AvailableDetectionTypes { get; protected set; }

        #region ISpikeDetector

        /// <summary>
        /// The setter raises the three applicability flags because they are computed from
        /// Detection, then sends the display the active state plus the selected array's rising and
        /// falling flags and value dictionaries.
        /// </summary>
        public DetectionType Detection
        {
            get
            {
                return spikeDetector.GetDetectorSettings(SelectedArray).Detection;
            }

            set
            {
                spikeDetector.GetDetectorSettings(SelectedArray).Detection = value;
                OnChanged("Detection");
                OnChanged("IsAbsoluteThresholdApplicable");
                OnChanged("IsThresholdApplicable");
                OnChanged("IsSlopeApplicable");
                spikeDetectorDisplayVMI.ThresholdDetectionStatusChanged(ThresholdDetectionActive, spikeDetector.GetDetectorSettings(SelectedArray).RisingThreshold, spikeDetector.GetDetectorSettings(SelectedArray).FallingThreshold,
                    spikeDetector.GetDetectorSettings(SelectedArray).RisingThresholdValue, spikeDetector.GetDetectorSettings(SelectedArray).FallingThresholdValue);
            }
        }

        /// <summary>
        /// Stores the factor for the selected array, then recomputes absolute thresholds (true,
        /// false here; false, true in FallingStdDevValue) before redrawing spikes.
        /// </summary>
        public decimal RisingStdDevValue
        {
            get
            {
                return spikeDetector.GetDetectorSettings(SelectedArray).RisingStdDevFactor;
            }

            set
            {
                spikeDetector.GetDetectorSettings(SelectedArray).RisingStdDevFactor = value;
                OnChanged("RisingStdDevValue");
                spikeDetector.CalcAbsoluteThresholdsFromStatistics(true, false, this.GainValues);
                spikeDetector.RecalculateAndDrawSpikes();
            }
        }

        public decimal FallingStdDevValue
        {
            get
            {
                return spikeDetector.GetDetectorSettings(SelectedArray).FallingStdDevFactor;
            }

            set
            {
                spikeDetector.GetDetectorSettings(SelectedArray).FallingStdDevFactor = value;
                OnChanged("FallingStdDevValue");
                spikeDetector.CalcAbsoluteThresholdsFromStatistics(false, true, this.GainValues);
                spikeDetector.RecalculateAndDrawSpikes();
            }
        }

        /// <summary>
        /// Re-raises change events for nearly every bound property and then resyncs the display, so
        /// all bindings re-read from the detector in one pass.
        /// </summary>
        public virtual void RefreshGui()
        {
            OnChanged("MultiArrayLayout");
            OnChanged("ContentApplyAbsoluteThresholdToAllButton");
            OnChanged("SelectedArray");
            OnChanged("Detection");
            OnChanged("IsAbsoluteThresholdApplicable");
            OnChanged("IsThresholdApplicable");
            OnChanged("IsSlopeApplicable");
            OnChanged("DeadTime");
            OnChanged("MeasureTime");
            OnChanged("RisingThreshold");
            OnChanged("FallingThreshold");
            OnChanged("RisingThresholdValue");
            OnChanged("FallingThresholdValue");
            OnChanged("PreTrigger");
            OnChanged("PostTrigger");
            OnChanged("MinSlopeRaiseTime");
            OnChanged("MaxSlopeRaiseTime");
            OnChanged("SlopeDetection");
            OnChanged("MinSlopeAmplitude");
            OnChanged("MinSlopeStdDev");
            OnChanged("RisingThresholdValue");
            OnChanged("FallingThresholdValue");
            spikeDetectorDisplayVMI.CopySpikeThresholdsToOverview();
            spikeDetectorDisplayVMI.ThresholdDetectionStatusChanged(ThresholdDetectionActive, spikeDetector.GetDetectorSettings(SelectedArray).RisingThreshold, spikeDetector.GetDetectorSettings(SelectedArray).FallingThreshold, 
                spikeDetector.GetDetectorSettings(SelectedArray).RisingThresholdValue, spikeDetector.GetDetectorSettings(SelectedArray).FallingThresholdValue);
        }

        /// <summary>
        /// Stored in thousandths: a stored 1500 reads as 1.5. Values below 0.5 and unchanged values
        /// are dropped silently with no event; the long cast truncates, so 0.7505 is stored as 750.
        /// </summary>
        public decimal DeadTime
        {
            get
            {
                return spikeDetector.GetDetectorSettings(SelectedArray).DeadTime / (decimal)1000.0;
            }

            set
            {
                if (value >= (decimal)0.5)
                {
                    if (value != DeadTime)
                    {
                        spikeDetector.GetDetectorSettings(SelectedArray).DeadTime = (long)(value * (decimal)1000.0);
                        OnChanged("DeadTime");
                        spikeDetector.RecalculateAndDrawSpikes();
                    }
                }
            }
        }

        /// <summary>
        /// The three dead time slider settings are plain auto-properties filled by the constructor
        /// and raise no change events.
        /// </summary>
        public decimal DeadTimeIncrement { get; set; }

        public decimal DeadTimeMaximum { get; set; }

        public decimal DeadTimeMinimum { get; set; }

        /// <summary>
        /// Read from SpikeDetectorSettings rather than per-array settings, so it is shared and does
        /// not follow SelectedArray; unlike DeadTime it triggers no recalculation.
        /// </summary>
        public decimal MeasureTime
        {
            get { return spikeDetector.SpikeDetectorSettings.MeasureTime / (decimal)1000; }

            set
            {
                if (MeasureTime != value)
                {
                    spikeDetector.SpikeDetectorSettings.MeasureTime = (long)(value * 1000);
                    OnChanged("MeasureTime");
                }
            }
        }

        /// <summary>
        /// Enables or disables the rising threshold for the selected array, with the same
        /// recompute-and-redraw sequence as RisingStdDevValue.
        /// </summary>
        public bool RisingThreshold
        {
            get
            {
                return spikeDetector.GetDetectorSettings(SelectedArray).RisingThreshold;
            }

            set
            {
                spikeDetector.GetDetectorSettings(SelectedArray).RisingThreshold = value;
                OnChanged("RisingThreshold");
                spikeDetector.CalcAbsoluteThresholdsFromStatistics(true, false, this.GainValues);
                spikeDetector.RecalculateAndDrawSpikes();
            }
        }

        /// <summary>
        /// Mirror of RisingThreshold that passes false, true to the threshold calculation.
        /// </summary>
        public bool FallingThreshold
        {
            get
            {
                return spikeDetector.GetDetectorSettings(SelectedArray).FallingThreshold;
            }

            set
            {
                spikeDetector.GetDetectorSettings(SelectedArray).FallingThreshold = value;
                OnChanged("FallingThreshold");
                spikeDetector.CalcAbsoluteThresholdsFromStatistics(false, true, this.GainValues);
                spikeDetector.RecalculateAndDrawSpikes();
            }
        }

        public decimal ManualThresholdMaximum
        {
            get
            {
                return manualThresholdMaximum;
            }

            set
            {
                manualThresholdMaximum = value;
                OnChanged("ManualThresholdMaximum");
            }
        }

        public decimal ManualThresholdMinimum
        {
            get
            {
                return manualThresholdMinimum;
            }

            set
            {
                manualThresholdMinimum = value;
                OnChanged("ManualThresholdMinimum");
            }
        }
        /// <summary>
        /// Step size for the pre trigger input, raising its change event when set.
        /// </summary>
        public decimal PreTriggerIncrement
        {
            get
            {
                return preTriggerIncrement;
            }

            set
            {
                preTriggerIncrement = value;
                OnChanged("PreTriggerIncrement");
            }
        }

        /// <summary>
        /// Raises no change event, so a later change reaches bindings only through an unrelated
        /// refresh.
        /// </summary>
        public decimal PreTriggerMaximum { get; set; }

        public decimal PreTriggerMinimum
        {
            get
            {
                return preTriggerMinimum;
            }

            set
            {
                preTriggerMinimum = value;
                OnChanged("PreTriggerMinimum");
            }
        }
        public decimal PostTriggerIncrement
        {
            get
            {
                return postTriggerIncrement;
            }

            set
            {
                postTriggerIncrement = value;
                OnChanged("PostTriggerIncrement");
            }
        }

        public decimal PostTriggerMaximum { get; set; }

        public decimal PostTriggerMinimum
        {
            get
            {
                return postTriggerMinimum;
            }

            set
            {
                postTriggerMinimum = value;
                OnChanged("PostTriggerMinimum");
            }
        }

        /// <summary>
        /// Stored in thousandths like DeadTime, with no range check; UpdateSpikeDetectorSettings
        /// runs before RecalculateAndDrawSpikes so the redraw uses the new window.
        /// </summary>
        public decimal PreTrigger
        {
            get
            {
                return spikeDetector.GetDetectorSettings(SelectedArray).PreTrigger / (decimal)1000.0;
            }

            set
            {
                spikeDetector.GetDetectorSettings(SelectedArray).PreTrigger = (long)(value * (decimal)1000.0);
                OnChanged("PreTrigger");
                spikeDetector.UpdateSpikeDetectorSettings();
                spikeDetector.RecalculateAndDrawSpikes();
            }
        }

        /// <summary>
        /// Same scaling and update order as PreTrigger.
        /// </summary>
        public decimal PostTrigger
        {
            get
            {
                return spikeDetector.GetDetectorSettings(SelectedArray).PostTrigger / (decimal)1000.0;
            }

            set
            {
                spikeDetector.GetDetectorSettings(SelectedArray).PostTrigger = (long)(value * (decimal)1000.0);
                OnChanged("PostTrigger");
                spikeDetector.UpdateSpikeDetectorSettings();
                spikeDetector.RecalculateAndDrawSpikes();
            }
        }

        /// <summary>
        /// The getter returns the raw stored value while MaxSlopeRaiseTime is divided by 1000, so
        /// the check compares in stored units: with a stored max of 2000 (reads 2), values up to
        /// 1999 are accepted and 2000 throws before the change event.
        /// </summary>
        public decimal MinSlopeRaiseTime
        {
            get
            {
                return spikeDetector.GetDetectorSettings(SelectedArray).MinSlopeRaiseTime;
            }

            set
            {
                if (value < MaxSlopeRaiseTime * 1000)
                {
                    spikeDetector.GetDetectorSettings(SelectedArray).MinSlopeRaiseTime = (long)value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "Min slope rise time must be less than max slope rise time");
                }

                OnChanged("MinSlopeRaiseTime");
            }
        }

        /// <summary>
        /// With a stored min of 500, value * 1000 must exceed 500, so 0.5 throws and 0.501 is
        /// stored as 501; a failing value leaves the setting unchanged and raises no event.
        /// </summary>
        public decimal MaxSlopeRaiseTime
        {
            get
            {
                return spikeDetector.GetDetectorSettings(SelectedArray).MaxSlopeRaiseTime / (decimal)1000;
            }

            set
            {
                if (value * 1000 > MinSlopeRaiseTime)
                {
                    spikeDetector.GetDetectorSettings(SelectedArray).MaxSlopeRaiseTime = (long)(value * 1000);
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "Max slope rise time must be higher than min slope rise time");
                }

                OnChanged("MaxSlopeRaiseTime");
            }
        }

        /// <summary>
        /// The slope settings below only store and announce; they do not recalculate or redraw
        /// spikes.
        /// </summary>
        public SlopeDetectionType SlopeDetection
        {
            get { return spikeDetector.GetDetectorSettings(SelectedArray).SlopeDetection; }

            set
            {
                spikeDetector.GetDetectorSettings(SelectedArray).SlopeDetection = value;
                OnChanged("SlopeDetection");
            }
        }

        public decimal MinSlopeAmplitude
        {
            get { return spikeDetector.GetDetectorSettings(SelectedArray).MinSlopeAmplitude; }

            set
            {
                spikeDetector.GetDetectorSettings(SelectedArray).MinSlopeAmplitude = value;
                OnChanged("MinSlopeAmplitude");
            }
        }

        public decimal MinSlopeStdDev
        {
            get { return spikeDetector.GetDetectorSettings(SelectedArray).MinSlopeStdDev; }

            set
            {
                spikeDetector.GetDetectorSettings(SelectedArray).MinSlopeStdDev = value;
                OnChanged("MinSlopeStdDev");
            }
        }

        /// <summary>
        /// property used to render absolute threshold gui length dependent on detection method
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(WpfTools.Binding.BooleanToCollapsedVisibilityConverter))]
        public bool IsAbsoluteThresholdApplicable
        {
            // True only for ManualThreshold; the Detection and SelectedArray setters raise its
            // change event.
            get { return spikeDetector.GetDetectorSettings(SelectedArray).Detection == DetectionType.ManualThreshold; }
        }

        /// <summary>
        /// True only for Threshold detection, converted to a visible or collapsed state for the
        /// view.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(WpfTools.Binding.BooleanToCollapsedVisibilityConverter))]
        public bool IsThresholdApplicable
        {
            get { return spikeDetector.GetDetectorSettings(SelectedArray).Detection == DetectionType.Threshold; }
        }

        /// <summary>
        /// True only for Slope detection.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(WpfTools.Binding.BooleanToCollapsedVisibilityConverter))]
        public bool IsSlopeApplicable
        {
            get { return spikeDetector.GetDetectorSettings(SelectedArray).Detection == DetectionType.Slope; }
        }

        /// <summary>
        /// True when more than one settings entry exists; the setter ignores its value and only
        /// raises the event so bindings re-read the count.
        /// </summary>
        public bool MultiArrayLayout
        {
            get
            {
                return spikeDetector.SpikeDetectorSettings.Count > 1;
            }

            set
            {
                OnChanged("MultiArrayLayout");
            }
        }

        /// <summary>
        /// Label for the apply button: "Apply to well" in a multi-array layout, "Apply to all"
        /// otherwise.
        /// </summary>
        public string ContentApplyAbsoluteThresholdToAllButton
        {
            get 
            {
                if (this.MultiArrayLayout)
                    return "Apply to well";
                else
                    return "Apply to all";
            }
        }
        #endregion

        /// <summary>
        /// True for ManualThreshold or Threshold and false for Slope or any other type; passed to
        /// the display so it knows whether threshold lines apply.
        /// </summary>
        public bool ThresholdDetectionActive
        {
            get
            {
                DetectionType activeDetectionMethod = spikeDetector.GetDetectorSettings(SelectedArray).Detection;
                return activeDetectionMethod == DetectionType.ManualThreshold || activeDetectionMethod == DetectionType.Threshold;
            }
        }
        /// <summary>
        /// Returns the selected array's dictionary itself, as handed out by the detector settings.
        /// </summary>
        System.Collections.Generic.Dictionary<int, decimal> BranelorDisplayControls.SpikeDetectorOnlineDisplay.IArraySpikeThresholds.RisingThresholdValue
        {
            get { return spikeDetector.GetDetectorSettings(this.SelectedArray).RisingThresholdValue; }
        }

        System.Collections.Generic.Dictionary<int, decimal> BranelorDisplayControls.SpikeDetectorOnlineDisplay.IArraySpikeThresholds.FallingThresholdValue
        {
            get { return spikeDetector.GetDetectorSettings(this.SelectedArray).FallingThresholdValue; }
        }

        /// <summary>
        /// Changes no settings; only raises events so bindings re-read the rising flag and value
        /// after they were changed elsewhere.
        /// </summary>
        public void RisingThresholdChanged()
        {
            OnChanged("RisingThreshold");
            OnChanged("RisingThresholdValue");
        }
        public void FallingThresholdChanged()
        {
            OnChanged("FallingThreshold");
            OnChanged("FallingThresholdValue");
        }

        /// <summary>
        /// Hands straight to the detector, which decides whether only the selected array or all
        /// arrays are measured.
        /// </summary>
        public void RemeasureStatistics(bool forAllArrays)
        {
            spikeDetector.RemeasureStatisticalValues(forAllArrays);
        }

        /// <summary>
        /// selected array for which slider shall be displayed
        /// </summary>
        private int selectedArray;
        /// <summary>
        /// No range check is done here; any index goes to GetDetectorSettings. The setter raises
        /// events for every per-array property so the panel shows the new array, but it neither
        /// redraws spikes nor notifies the display view model.
        /// </summary>
        public int SelectedArray
        {
            get
            {
                return selectedArray;
            }

            set
            {
                selectedArray = value;
                this.OnChanged("SelectedArray");
                
                this.OnChanged("Detection");
                this.OnChanged("IsAbsoluteThresholdApplicable");
                this.OnChanged("IsThresholdApplicable");
                this.OnChanged("IsSlopeApplicable");
                 this.OnChanged("RisingStdDevValue");
            this.OnChanged("FallingStdDevValue");
            this.OnChanged("DeadTime");
            this.OnChanged("MeasureTime");
            this.OnChanged("RisingThreshold");
            this.OnChanged("FallingThreshold");
            this.OnChanged("RisingThresholdValue");
            this.OnChanged("FallingThresholdValue");
            this.OnChanged("PreTrigger");
            this.OnChanged("PostTrigger");
            this.OnChanged("MinSlopeRaiseTime");
        this.OnChanged("MaxSlopeRaiseTime");
        this.OnChanged("SlopeDetection");

                this.OnChanged("MinSlopeAmplitude");
                this.OnChanged("MinSlopeStdDev");
            }
        }

        /// <summary>
        /// Shortcut for derived classes to the selected array's settings, fetched fresh on each
        /// access.
        /// </summary>
        protected SpikeDetectorParameter DetectorParameter { get { return spikeDetector.GetDetectorSettings(SelectedArray); } }

        /// <summary>
        /// Sets slider defaults: pre trigger 0 to 5 in steps of 1, post trigger 1 to 15 in steps of
        /// 1, dead time 0 to 4000 in steps of 0.1. spikeDetector is still unset here, so no
        /// detector-backed property may be read yet.
        /// </summary>
        protected SpikeDetectorViewModelBase()
        {
            this.PreTriggerIncrement = 1.0m;
            this.PostTriggerIncrement = 1.0m;
            this.PreTriggerMaximum = 5.0m;
            this.PreTriggerMinimum = 0.0m;
            this.PostTriggerMaximum = 15.0m;
            this.PostTriggerMinimum = 1.0m;

            this.DeadTimeIncrement = 0.1m;
            this.DeadTimeMaximum = 4000.0m;
            this.DeadTimeMinimum = 0.0m;
        }



    }
}
