/*
 * Builds a selection list of wireless LED states: each enum value other than Unknown and Invalid
 * is wrapped with display text fetched once from DataSourceWireless. ToString returns that text,
 * so a list control can show an item without a template.
 */
using System;
using System.Collections.Generic;
using JaldeVia;
using static JaldeVia.DataSource;

namespace AlnoTra.SysaLio
{
    public class WpaLedStateInfo
    {
        private EnWpaLedState myWpaLedState;
        private string myWpaLedStateString;

        public EnWpaLedState WpaLedState
        {
            get { return myWpaLedState; }
            set { myWpaLedState = value; }
        }

        public string WpaLedStateString
        {
            get { return myWpaLedStateString; }
            private set { myWpaLedStateString = value; }
        }


        /// <summary>
        /// The display string is set here only, so assigning WpaLedState later leaves
        /// WpaLedStateString showing the original state.
        /// </summary>
        public WpaLedStateInfo(EnWpaLedState ledState)
        {
            WpaLedState = ledState;
            WpaLedStateString = DataSourceWireless.GetWpaLedStateString(ledState);
        }

        public override string ToString()
        {
            return WpaLedStateString;
        }
    }
    /// <summary>
    /// LED states offered for selection: every EnWpaLedState value except BlueOff and Undefined, in
    /// enum order.
    /// </summary>
    public class WpaLedStateList
    {
        private List<WpaLedStateInfo> myWpaLedStateInfos;

        public List<WpaLedStateInfo> WpaLedStateInfos
        {
            get { return myWpaLedStateInfos; }
            set { myWpaLedStateInfos = value; }
        }


        public WpaLedStateList()
        {
            WpaLedStateInfos = new List<WpaLedStateInfo>();
            // GetValues returns the values sorted by their underlying number, which fixes the
            // order of the list.
            Array enumValsTemp = Enum.GetValues(typeof(EnWpaLedState));

            foreach (var wpaLedStateTemp in enumValsTemp)
            {
                // Each value is unboxed from the untyped Array before comparison; Unknown and
                // Invalid are dropped so they are never offered as a choice.
                if ((EnWpaLedState)wpaLedStateTemp != EnWpaLedState.Unknown &&
                    (EnWpaLedState)wpaLedStateTemp != EnWpaLedState.Invalid)
                {
                    WpaLedStateInfo wpaLedStateItem = new WpaLedStateInfo((EnWpaLedState)wpaLedStateTemp);
                    WpaLedStateInfos.Add(wpaLedStateItem);
                }
            }
        }
    }
}
