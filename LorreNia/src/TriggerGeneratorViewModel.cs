/*
 * Exposes a TriggerGeneratorInstrument's timer settings to a WPF view and writes user edits
 * straight back into its TimerTriggerSettings. Wait and interval times pass through Units objects,
 * which keep a number and a selected unit for display while the settings hold nanoseconds.
 * ApplyTriggerEventTimes copies event times between the settings' nanosecond list and
 * EventTimeItem rows of hour, minute, second and millisecond text, and its flag picks the
 * direction. Manual triggers come from CmdGenerateTrigger, a global Ctrl+Alt+Space hotkey and the
 * per-item ManualEventItemVm wrappers, and all of them end in ManualTrigger.SetValue.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WpfTools.MVVM;
using GalteLio.UserInteraction;
using NHotkey;
using NHotkey.Wpf;
using System.Windows;
using LorreNia.SybeVik;

internal class TriggerGeneratorViewModel : ViewModelBase
{
   readonly TriggerGeneratorInstrument  _TriggerGenerator;
   string                               _UserDefinedInstrumentName;
   readonly Units                       _WaitTimeUnits;
   readonly Units                       _IntervalTimeUnits;
   bool                                 _EnableControls;

   /// <summary>
   /// Raised from the TimerTriggerMode setter before its property change notification.
   /// </summary>
   public event Action<EnTimerTriggerMode>    TimerTriggerModeChanged;
   public event Action<int>                   ManualLabelChanged;

   public string UserDefinedInstrumentName
   {
      get
      {
          // A null name reads as empty, so bindings get a string.
          if (_UserDefinedInstrumentName == null)
              return String.Empty;

          return _UserDefinedInstrumentName;
      }
      set
      {
         _UserDefinedInstrumentName = value;
         OnChanged("UserDefinedInstrumentName");
      }
   }
   public ICommand CmdGenerateTrigger
   {
      get;
      set;
   }
   public EnTimerTriggerMode TimerTriggerMode
   {
      get
      {
         return _TriggerGenerator.TimerTriggerSettings.TimerTriggerMode;
      }
      set
      {
         _TriggerGenerator.TimerTriggerSettings.TimerTriggerMode = value;
         OnTimerTriggerTypeChanged(value);
         OnChanged("TimerTriggerMode");
      }
   }
   public EnTimerTriggerRepeatMode TimerTriggerRepeatMode
   {
      get
      {
         return _TriggerGenerator.TimerTriggerSettings.TimerTriggerRepeatMode;
      }
      set
      {
         _TriggerGenerator.TimerTriggerSettings.TimerTriggerRepeatMode = value;
      }
   }
   public Int64 TimerTriggerRepeat
   {
      get
      {
         return _TriggerGenerator.TimerTriggerSettings.TimerTriggerRepeat;
      }
      set
      {
         _TriggerGenerator.TimerTriggerSettings.TimerTriggerRepeat = value;
      }
   }
   public long WaitTime
   {
      get
      {
         return _WaitTimeUnits.Time;
      }
      set
      {
         // The settings get the Units' nanosecond total, not the entered number; with the min
         // factor of 60,000,000,000, entering 3 stores 180,000,000,000.
         _WaitTimeUnits.Time = value;
         _TriggerGenerator.TimerTriggerSettings.WaitTime = _WaitTimeUnits.TimeInNanoSeconds;
      }
   }
   public string WaitTimeUnit
   {
      get
      {
         return _WaitTimeUnits.Unit;
      }
      set
      {
         // The number is captured before the unit switch and written back after it, so the number
         // on screen stays the same and the nanoseconds are worked out again under the new unit;
         // switching 5 from s to min changes the stored value from 5,000,000,000 to
         // 300,000,000,000.
         long time = _WaitTimeUnits.Time;
         _WaitTimeUnits.SelectedUnit = value;
         _WaitTimeUnits.Time = time;

         _TriggerGenerator.TimerTriggerSettings.WaitTime = _WaitTimeUnits.TimeInNanoSeconds;
      }
   }
   public long IntervalTime
   {
      get
      {
         return _IntervalTimeUnits.Time;
      }
      set
      {
          _IntervalTimeUnits.Time = value;
          _TriggerGenerator.TimerTriggerSettings.IntervalTime = _IntervalTimeUnits.TimeInNanoSeconds;
      }
   }
   public string IntervalTimeUnit
   {
      get
      {
          return _IntervalTimeUnits.Unit;
      }
      set
      {
          long time = _IntervalTimeUnits.Time;
          _IntervalTimeUnits.SelectedUnit = value;
          _IntervalTimeUnits.Time = time;

          _TriggerGenerator.TimerTriggerSettings.IntervalTime = _IntervalTimeUnits.TimeInNanoSeconds;
      }
   }
   public List<string> AvailableWaitTimeUnits
   {
      get
      {
         return _WaitTimeUnits.UnitNames;
      }
   }
   public List<string> AvailableIntervalTimeUnits
   {
      get
      {
         return _IntervalTimeUnits.UnitNames;
      }
   }
   public bool EnableControls
   {
      get
      {
         return _EnableControls;
      }
      set
      {
         _EnableControls = value;
         OnChanged("EnableControls");
      }
   }
   public ObservableCollection<EventTimeItem> TriggerEventTimes
   {
      get;
      private set;
   }
   public List<ManualEventItemVm> ManualEventItems
   {
      get;
      set;
   }

   /// <summary>
   /// Builds the same unit tables with 5 s defaults but no instrument, event-time rows, manual
   /// items or hotkey; the command lambda reads _TriggerGenerator only when it runs.
   /// </summary>
   public TriggerGeneratorViewModel()
   {
      CmdGenerateTrigger = new ActionCommand((o) => { _TriggerGenerator.ManualTrigger.SetValue(0); }, o => CanGenerateTrigger(o));

      _WaitTimeUnits = new Units();
      // Each factor is the unit's length in nanoseconds, e.g. min = 60 × 1,000,000,000.
      _WaitTimeUnits.Add(new Unit("h", 3600000000000));
      _WaitTimeUnits.Add(new Unit("min", 60000000000));
      _WaitTimeUnits.Add(new Unit("s", 1000000000));
      _WaitTimeUnits.Add(new Unit("ms", 1000000));

      _IntervalTimeUnits = new Units();
      _IntervalTimeUnits.Add(new Unit("h", 3600000000000));
      _IntervalTimeUnits.Add(new Unit("min", 60000000000));
      _IntervalTimeUnits.Add(new Unit("s", 1000000000));
      _IntervalTimeUnits.Add(new Unit("ms", 1000000));

      _WaitTimeUnits.TimeInNanoSeconds      = 5L * 1000000 * 1000;
      _IntervalTimeUnits.TimeInNanoSeconds  = 5L * 1000000 * 1000;

      TriggerEventTimes = new ObservableCollection<EventTimeItem>();

      ManualEventItems = new List<ManualEventItemVm>();
   }
   public TriggerGeneratorViewModel(TriggerGeneratorInstrument triggerGenerator)
   {
      _TriggerGenerator = triggerGenerator;

      CmdGenerateTrigger = new ActionCommand((o) => { _TriggerGenerator.ManualTrigger.SetValue(0); }, o => CanGenerateTrigger(o));

      _WaitTimeUnits = new Units();
      _WaitTimeUnits.Add(new Unit("h", 3600000000000));
      _WaitTimeUnits.Add(new Unit("min", 60000000000));
      _WaitTimeUnits.Add(new Unit("s", 1000000000));
      _WaitTimeUnits.Add(new Unit("ms", 1000000));
      _IntervalTimeUnits = new Units();
      _IntervalTimeUnits.Add(new Unit("h", 3600000000000));
      _IntervalTimeUnits.Add(new Unit("min", 60000000000));
      _IntervalTimeUnits.Add(new Unit("s", 1000000000));
      _IntervalTimeUnits.Add(new Unit("ms", 1000000));

      // Seeded from the instrument's stored nanoseconds, so the view opens on the current
      // settings.
      _WaitTimeUnits.TimeInNanoSeconds     = triggerGenerator.TimerTriggerSettings.WaitTime;
      _IntervalTimeUnits.TimeInNanoSeconds = triggerGenerator.TimerTriggerSettings.IntervalTime;

      TriggerEventTimes = new ObservableCollection<EventTimeItem>();
      // One row per settings slot, with 1-based Ids; the rows stay empty until
      // ApplyTriggerEventTimes(false) copies the stored times in.
      for (int i = 0; i < triggerGenerator.TimerTriggerSettings.TriggerEventTimes.Count; i++)
         TriggerEventTimes.Add(new EventTimeItem(i + 1));

      try
      {
         // Registers Ctrl+Alt+Space system-wide under the name ManualTrigger; a combination
         // already taken raises HotkeyAlreadyRegisteredException, which is only traced, so
         // construction still succeeds.
         HotkeyManager.Current.AddOrReplace("ManualTrigger", Key.Space, ModifierKeys.Alt | ModifierKeys.Control, OnHotkeyManualTriggerGenerated);
      }
      catch (HotkeyAlreadyRegisteredException ex)
      {
         System.Diagnostics.Trace.TraceInformation("TriggerGeneratorSettingsViewModel unable to register global Hotkey ( " + ex.Message);
      }

      ManualEventItems = new List<ManualEventItemVm>();
      // Items are fetched by index, so the settings must hold at least ManualEventCount
      // ManualEventItems.
      CreateManualEventItems();
   }

   /// <summary>
   /// Receives the Index of the wrapper whose command ran (1..8 by default), while the button
   /// command and the hotkey send 0.
   /// </summary>
   private void MEvtManualTriggerGenerated(int obj)
   {
      _TriggerGenerator.ManualTrigger.SetValue(obj);
   }
   private void OnHotkeyManualTriggerGenerated(object sender, HotkeyEventArgs e)
   {
      _TriggerGenerator.ManualTrigger.SetValue(0);
   }
   private bool CanGenerateTrigger(object o)
   {
      return true;
   }

   /// <summary>
   /// True copies the UI rows into the settings' nanosecond list, and false rebuilds the UI rows
   /// from it. Each loop indexes the other list by the same position, so both lists need the same
   /// length.
   /// </summary>
   public void ApplyTriggerEventTimes(bool bUpdateUi)
   {
      if (bUpdateUi)
      {
         for (int i = 0; i < TriggerEventTimes.Count; i++)
         {
            // A row with all four fields empty marks an unused slot and is stored as -1.
            if (TriggerEventTimes[i].Hours == String.Empty &&
                TriggerEventTimes[i].Minutes == String.Empty &&
                (TriggerEventTimes[i].Seconds == String.Empty && TriggerEventTimes[i].MilliSeconds == String.Empty))
            {
               _TriggerGenerator.TimerTriggerSettings.TriggerEventTimes[i] = -1;
               continue;
            }

            // An empty field counts as zero, and Int64.Parse throws on non-numeric or null text.
            // Example: Hours 1 and Seconds 30 give 3,600,000,000,000 + 30,000,000,000 =
            // 3,630,000,000,000 ns.
            long hourValue         = TriggerEventTimes[i].Hours        == String.Empty ? 0 : Int64.Parse(TriggerEventTimes[i].Hours        ) * 60 * 60 * 1000000 * 1000;
            long minValue          = TriggerEventTimes[i].Minutes      == String.Empty ? 0 : Int64.Parse(TriggerEventTimes[i].Minutes      ) *      60 * 1000000 * 1000;
            long secValue          = TriggerEventTimes[i].Seconds      == String.Empty ? 0 : Int64.Parse(TriggerEventTimes[i].Seconds      ) *           1000000 * 1000;
            long msValue           = TriggerEventTimes[i].MilliSeconds == String.Empty ? 0 : Int64.Parse(TriggerEventTimes[i].MilliSeconds ) *              1000 * 1000;
            
            _TriggerGenerator.TimerTriggerSettings.TriggerEventTimes[i] = hourValue + minValue + secValue + msValue;
         }
      }
      else
      {
         for (int i = 0; i < _TriggerGenerator.TimerTriggerSettings.TriggerEventTimes.Count; i++)
         {
            // -1 becomes an all-empty row, matching the all-empty test in the other direction.
            if (_TriggerGenerator.TimerTriggerSettings.TriggerEventTimes[i] == -1)
            {
              TriggerEventTimes[i]
               = new EventTimeItem(i + 1, string.Empty, 
                                  string.Empty, 
                                  string.Empty, 
                                  string.Empty);
               continue;
            }
            else if (_TriggerGenerator.TimerTriggerSettings.TriggerEventTimes[i] == 0)
            {
               // Zero is shown as 0 ms, so it can be told apart from an unused slot; the splitting
               // below would otherwise leave every field empty.
               TriggerEventTimes[i]
               = new EventTimeItem(i + 1, string.Empty,
                                  string.Empty,
                                  string.Empty,
                                  0.ToString());
               continue;
            }
            var uiHour           = String.Empty;
            var uiMin            = String.Empty;
            var uiSec            = String.Empty;
            var uiMs             = String.Empty;
            long eventTimeValue  = _TriggerGenerator.TimerTriggerSettings.TriggerEventTimes[i];

            // Units are split off from largest to smallest, and a field is filled only when its
            // quotient is non-zero. Example: 3,630,000,000,000 ns gives hour 1 and leaves
            // 30,000,000,000; minutes are skipped, then seconds get 30.
            if (eventTimeValue / (1000000000L * 60 * 60) != 0)
            {
               long hourQuotient = eventTimeValue / (1000000000L * 60 * 60);
               uiHour            = hourQuotient.ToString();
               eventTimeValue   -= hourQuotient * 1000000000 * 60 * 60;
            }
            if (eventTimeValue / (1000000000L * 60) != 0)
            {
               long minQuotient  = eventTimeValue / (1000000000L * 60);
               uiMin             = minQuotient.ToString();
               eventTimeValue   -= minQuotient * 1000000000 * 60;
            }
            if (eventTimeValue / (1000000000) != 0)
            {
               long secQuotient  = eventTimeValue / (1000000000);
               uiSec             = secQuotient.ToString();
               eventTimeValue   -= secQuotient * 1000000000;
            }
            // The rest is cut down to whole milliseconds; a remainder below 1,000,000 ns is still
            // non-zero and shows as 0.
            if (eventTimeValue != 0)
            {
               long msQuotient   = eventTimeValue / 1000000;
               uiMs              = msQuotient.ToString();
               eventTimeValue   -= msQuotient * 1000000;
            }
            TriggerEventTimes[i] = new EventTimeItem(i + 1, uiHour, uiMin, uiSec, uiMs);
         }
      }
   }

   /// <summary>
   /// Rebuilds the UI rows from the instrument's current event times, then loads wait and interval
   /// from newSettings and notifies each bound property. The manual item wrappers are dropped and
   /// built again over the instrument's ManualEventItems.
   /// </summary>
   public void LoadSettings(TimerTriggerSettings newSettings)
   {
      ApplyTriggerEventTimes(false);

      _WaitTimeUnits.TimeInNanoSeconds       = newSettings.WaitTime;
      _IntervalTimeUnits.TimeInNanoSeconds   = newSettings.IntervalTime;
      OnChanged("WaitTime");
      OnChanged("WaitTimeUnit");
      OnChanged("IntervalTime");
      OnChanged("IntervalTimeUnit");

      for (int i = 0; i < _TriggerGenerator.TimerTriggerSettings.ManualEventCount; i++)
      {
         ManualEventItems[i].EvtManualEvent -= MEvtManualTriggerGenerated;
         ManualEventItems[i].EvtLabelChanged -= OnManualLabelChanged;
      }
      // Clearing before rebuilding leaves exactly ManualEventCount wrappers in the list.
      ManualEventItems.Clear();
      CreateManualEventItems();

      OnChanged("TriggerEventTimes");
   }

   /// <summary>
   /// Wraps each of the first ManualEventCount settings items, so edits through a wrapper land in
   /// the settings, and hooks the wrapper's trigger and label events to this view model.
   /// </summary>
   void CreateManualEventItems()
   {
      for (int iOut = 0; iOut < _TriggerGenerator.TimerTriggerSettings.ManualEventCount; iOut++)
      {
         ManualEventItemVm meItem = new ManualEventItemVm(_TriggerGenerator.TimerTriggerSettings.ManualEventItems[iOut]);

         meItem.EvtManualEvent += MEvtManualTriggerGenerated;
         meItem.EvtLabelChanged += OnItemLabelChanged;
         ManualEventItems.Add(meItem);
      }
   }

   /// <summary>
   /// Relays to OnManualLabelChanged, which raises ManualLabelChanged with the item's Index.
   /// </summary>
   private void OnItemLabelChanged(int obj)
   {
      OnManualLabelChanged(obj);
   }

   protected virtual void OnTimerTriggerTypeChanged(EnTimerTriggerMode obj)
   {
      TimerTriggerModeChanged?.Invoke(obj);
   }
   protected virtual void OnManualLabelChanged(int obj)
   {
      ManualLabelChanged?.Invoke(obj);
   }

   /// <summary>
   /// One row of the event-time grid, with a 1-based Id and four text fields that are empty when
   /// that part is zero or unset.
   /// </summary>
   public class EventTimeItem
   {
      public int Id
      {
         get;
         set;
      }
      public string Hours
      {
         get;
         set;
      }
      public string Minutes
      {
         get;
         set;
      }
      public string Seconds
      {
         get;
         set;
      }
      public string MilliSeconds
      {
         get;
         set;
      }

      /// <summary>
      /// Creates an all-empty row, which ApplyTriggerEventTimes(true) stores as -1.
      /// </summary>
      public EventTimeItem(int id)
      {
         Id           = id;
         Hours        = string.Empty;
         Minutes      = string.Empty;
         Seconds      = string.Empty;
         MilliSeconds = string.Empty;
      }
      public EventTimeItem(int id, string hour, string min, string sec, string ms)
      {
         Id            = id;
         this.Hours    = hour;
         this.Minutes  = min;
         this.Seconds  = sec;
         this.MilliSeconds = ms;
      }
   }
}
