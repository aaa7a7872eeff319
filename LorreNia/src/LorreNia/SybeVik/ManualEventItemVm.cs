/*
 * Wraps one ManualEventItem for binding; Index, Number and Label read and write the wrapped item
 * directly, so edits land in the object given to the constructor. Running CmdManualEvent raises
 * EvtManualEvent with the item's Index, and setting Label raises EvtLabelChanged with the Index,
 * so an owner can react without holding the item.
 */
using System;
using System.Windows.Input;
using WpfTools.MVVM;

namespace LorreNia.SybeVik
{
   public class ManualEventItemVm : ViewModelBase
   {
      private ManualEventItem _ManualEventItem;

      public ICommand CmdManualEvent
      {
         get;
         set;
      }

      public event Action<int>    EvtManualEvent;
      public event Action<int>    EvtLabelChanged;

      public int Index
      {
         get
         {
            return _ManualEventItem.Index;
         }
         set
         {
            _ManualEventItem.Index = value;
         }
      }
      public int Number
      {
         get
         {
            return _ManualEventItem.Number;
         }
         set
         {
            _ManualEventItem.Number = value;
         }
      }
      public string Label
      {
         get
         {
            return _ManualEventItem.Label;
         }
         set
         {
            _ManualEventItem.Label = value;
            // Raised after the write, so a handler reading Label sees the new text; Index and
            // Number setters raise nothing.
            OnEvtLabelChanged(Index);
         }
      }

      public ManualEventItemVm(ManualEventItem meItem)
      {
         _ManualEventItem = meItem;

         // Index is read when the command runs, not when it is built.
         CmdManualEvent = new ActionCommand(o => { OnEvtManualEvent(_ManualEventItem.Index); }, o => CanGenerateTrigger(o));
      }

      private bool CanGenerateTrigger(object o)
      {
          return true;
      }

      // Invoke the Changed event
      protected virtual void OnEvtManualEvent(int index)
      {
         EvtManualEvent?.Invoke(index);
      }
      protected virtual void OnEvtLabelChanged(int obj)
      {
         EvtLabelChanged?.Invoke(obj);
      }
   }
}
