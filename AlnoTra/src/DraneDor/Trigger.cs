/*
 * Describes one start or stop trigger, which is manual, feedback or a digital input bit with an
 * edge, and converts it to and from text labels. GetAvailableTriggerAS builds the list of labels,
 * SetTriggerFromString parses a chosen label back into settings, and GetSelectedTriggerAS gives
 * the label for the current settings. All three must agree on the digital-input format: the
 * prefix, a space, then the bit number.
 */
using System;
using System.Collections.Generic;
using static JaldeVia.StimulatorW2100;

namespace AlnoTra.DraneDor
{
    public class Trigger
    {
        public static readonly string LabelManual = "Manual";
        public static readonly string LabelFeedback = "Feedback";
        public static readonly string LabelDigitalInPrefix = "Dig In Bit";

        private enTrigger mTriggerType;
        public enTrigger TriggerType
        {
            get { return mTriggerType; }
            set { mTriggerType = value; }
        }

        private int mDigInBit;
        public int DigInBit
        {
            get { return mDigInBit; }
            set { mDigInBit = value; }
        }

        private enEdge mTriggerEdge;
        public enEdge TriggerEdge
        {
            get { return mTriggerEdge; }
            set { mTriggerEdge = value; }
        }

        /// <summary>
        /// Excluded from serialization, and a new list of bits 0 to 15 is built on every read.
        /// </summary>
        [YAXLib.YAXDontSerialize]
        public List<int> AvailableDigInBits
        {
            get
            {
                return new List<int>()
                {
                    0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15
                };
            }
        }

        public Trigger()
        {
            TriggerType = enTrigger.Manual;
            DigInBit = 0;
            TriggerEdge = enEdge.Rising;
        }

        public void SetTriggerFromString(string fromString)
        {
            // Only the digital-input label has four space-separated words ("Dig In Bit" plus a
            // number), so the word count selects that case. For example, "Dig In Bit 7" sets DigIn
            // with bit 7.
            if (fromString.Split(' ').Length == 4)
            {
                TriggerType = enTrigger.DigIn;
                // A four-word string whose last word is not a number throws FormatException, and
                // by then TriggerType has already been set to DigIn.
                DigInBit = int.Parse((fromString.Split(' '))[3]);
            }
            else
            {
                // Any other text, unknown text included, falls back to Manual. This method never
                // changes the edge.
                switch (fromString)
                {
                    case "Feedback":
                        TriggerType = enTrigger.Feedback;
                        break;
                    default:
                        TriggerType = enTrigger.Manual;
                        break;
                }
            }
        }

        public string GetSelectedTriggerAS()
        {
            switch (TriggerType)
            {
                case enTrigger.Manual:
                    return LabelManual;
                case enTrigger.Feedback:
                    return LabelFeedback;
                case enTrigger.DigIn:
                    return LabelDigitalInPrefix + " " + DigInBit;
            }
            // Enum values not handled above also get the Manual label.
            return LabelManual;
        }

        public List<string> GetAvailableTriggerAS(bool isFeedbackAsStartModeEnabled)
        {
            List<string> result = new List<string>();
            result.Add(LabelManual);

            // Feedback is offered only when enabled, placed between Manual and the sixteen
            // digital-input labels.
            if (isFeedbackAsStartModeEnabled)
            {
                result.Add(LabelFeedback);
            }

            foreach (int bit in AvailableDigInBits)
            {
                result.Add(LabelDigitalInPrefix + " " + bit);
            }

            return result;
        }

        /// <summary>
        /// Switches between Rising and Falling and returns the new edge. Any other value is
        /// returned unchanged.
        /// </summary>
        public enEdge ToggleTriggerEdge()
        {
            switch (TriggerEdge)
            {
                case enEdge.Rising:
                    TriggerEdge = enEdge.Falling;
                    break;
                case enEdge.Falling:
                    TriggerEdge = enEdge.Rising;
                    break;
            }

            return TriggerEdge;
        }
    }
}
