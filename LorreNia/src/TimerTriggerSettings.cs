/*
 * Holds the timer trigger configuration and round-trips it as XML with YAXLib: GetXmlString
 * serializes the whole object, and LoadFromXml rebuilds one and reports the outcome as a
 * ResultTuple.
 */
using System;
using System.Collections.Generic;
using YAXLib;
using NorneMex.Utilities;
using NorneMex.Core.Instruments.Accessories;
using Branelor.Tools;
using LorreNia.SybeVik;

internal class TimerTriggerSettings : InstrumentSettings
{
   public readonly int ManualEventCount = 8;

   public EnTimerTriggerMode TimerTriggerMode { get; set; }
   public Int64 WaitTime { get; set; }
   public Int64 IntervalTime { get; set; }
   public EnTimerTriggerRepeatMode TimerTriggerRepeatMode { get; set; }
   public Int64 TimerTriggerRepeat { get; set; }
   public List<Int64> TriggerEventTimes { get; set; }
   /// <summary>
   /// Lets deserialization continue without error when this element is absent from the XML.
   /// </summary>
   [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
   public List<ManualEventItem> ManualEventItems { get; set; }

   public TimerTriggerSettings()
   {
      Version = 2;

      TimerTriggerMode              = EnTimerTriggerMode.Periodic;
      WaitTime                      = 0;
      // 5 × 1,000,000 × 1000 = 5,000,000,000 ns, a 5 s default; the 5L keeps the product in 64-bit
      // arithmetic.
      IntervalTime                  = 5L * 1000000 * 1000;
      TimerTriggerRepeatMode        = EnTimerTriggerRepeatMode.Infinite;
      TimerTriggerRepeat            = 1;
      TriggerEventTimes             = new List<Int64>();
      // Ten event-time slots, each -1, which the view model treats as an unused slot.
      for (int i = 0; i < 10; i++)
         TriggerEventTimes.Add(-1);

      CreateManualEventItems();
   }

   public void CreateManualEventItems()
   {
      ManualEventItems = new List<ManualEventItem>();
      for (int iOut = 0; iOut < ManualEventCount; iOut++)
      {
         // Index and number are both 1-based, so the eight items are 1..8 and each label is the
         // resource prefix followed by that number.
         var item = new ManualEventItem(iOut + 1,  // Index
                                        iOut + 1,  // Nr
                                        LorreNia.Properties.Resources.ManualItemPrefix + (iOut + 1).ToString());
         ManualEventItems.Add(item);
      }
   }

   public override string GetXmlString()
   {
      YAXSerializer serializer = new YAXSerializer(typeof(TimerTriggerSettings));

      return serializer.Serialize(this);
   }

   public static ResultTuple LoadFromXml(string xmlString, out TimerTriggerSettings result)
   {
      return YaxSerialization.FromXmlString(xmlString, out result);
   }
}
