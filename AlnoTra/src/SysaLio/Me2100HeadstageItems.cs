/*
 * Keeps a fixed-size observable list of ME2100 headstage slots, one per connector. The constructor
 * fills every slot with a placeholder item built from its 1-based position. AddHeadstage
 * overwrites the slot named by an item's connector index, and ClearItems puts the placeholders
 * back. UpdateVisibility copies each item's Connected flag into IsVisible. Every write goes
 * through the collection indexer, so the slot count set at construction stays the same unless
 * HsItems itself is replaced.
 */
using Branelor.DeviceTools;
using System.Collections.ObjectModel;
using WpfTools.MVVM;

namespace AlnoTra.SysaLio
{
    public class Me2100HeadstageItems : ViewModelBase
    {
        private ObservableCollection<Me2100HeadstageItem> myHsItems;

        /// <summary>
        /// The setter calls no OnChanged, so replacing the whole collection raises no property
        /// notification; only changes inside the collection are observable.
        /// </summary>
        public ObservableCollection<Me2100HeadstageItem> HsItems
        {
            get { return myHsItems; }
            set { myHsItems = value; }
        }


        /// <summary>
        /// For example, 4 gives slots 0 to 3 holding placeholders for positions 1 to 4. Zero or a
        /// negative count leaves the list empty.
        /// </summary>
        public Me2100HeadstageItems(int maxNumberOfMe2100Headstages)
        {
            HsItems = new ObservableCollection<Me2100HeadstageItem>();

            for (int i = 0; i < maxNumberOfMe2100Headstages; i++)
            {
                HsItems.Add(new Me2100HeadstageItem(Me2100HeadstageSetting.MakeInvalidMe2100HeadstageSerialNumber(i + 1)));
            }
        }

        public int HsItemCount
        {
            get { return HsItems.Count; }
        }

        /// <summary>
        /// Returns the zero-based position of the first item whose Connected is true. It returns -1
        /// when none is connected or the list is empty. For example, if only slot 2 is connected,
        /// the result is 2.
        /// </summary>
        public int GetFirstConnectedHeadstageIndex()
        {
            int i = 0;
            foreach (Me2100HeadstageItem item in HsItems)
            {
                if (item.Connected)
                {
                    return i;
                }
                i++;
            }

            return -1;
        }

        /// <summary>
        /// Overwrites all four placeholders with sample items labelled A to D. Only the first one
        /// gets true for the two trailing flags.
        /// </summary>
        public static Me2100HeadstageItems GetDummyItems()
        {
            Me2100HeadstageItems dummyHsItems = new Me2100HeadstageItems(4);

            Me2100HeadstageItem headstageItem = null;
            headstageItem = new Me2100HeadstageItem("ME2100", "A", "0001", 32, 0, 0, "W8Headstage.png", true,
                true);
            dummyHsItems.HsItems[0] = headstageItem;
            headstageItem = new Me2100HeadstageItem("ME2100", "B", "0002", 32, 1, 0, "W8Headstage.png", false,
                false);
            dummyHsItems.HsItems[1] = headstageItem;
            headstageItem = new Me2100HeadstageItem("ME2100", "C", "0003", 32, 2, 0, "W8Headstage.png", false,
                false);
            dummyHsItems.HsItems[2] = headstageItem;
            headstageItem = new Me2100HeadstageItem("ME2100", "D", "0004", 32, 3, 0, "W8Headstage.png", false,
                false);
            dummyHsItems.HsItems[3] = headstageItem;

            return dummyHsItems;
        }

        public static Me2100HeadstageItems GetEmptyItems()
        {
            Me2100HeadstageItems dummyHsItems = new Me2100HeadstageItems(4);

            // The char loop runs from 'A' to 'D', and i - 'A' maps these letters to slots 0 to 3.
            for (char i = 'A'; i <= 'A' + 3; i++)
            {
                Me2100HeadstageItem headstageItem = new Me2100HeadstageItem(new string(i, 1));
                dummyHsItems.HsItems[(int)(i - 'A')] = headstageItem;
            }

            return dummyHsItems;
        }

        /// <summary>
        /// The item's HeadstageConnectorIndex must be between 0 and HsItemCount - 1, or the
        /// collection indexer throws ArgumentOutOfRangeException. The slot is replaced, not
        /// inserted, so the count does not change.
        /// </summary>
        public void AddHeadstage(Me2100HeadstageItem hs)
        {
            HsItems[hs.HeadstageConnectorIndex] = hs;
        }

        /// <summary>
        /// Uses the same placeholder scheme as the constructor: slot i gets position i + 1, and the
        /// count is kept.
        /// </summary>
        public void ClearItems()
        {
            for (int i = 0; i < HsItems.Count; i++)
            {
                HsItems[i] = new Me2100HeadstageItem(Me2100HeadstageSetting.MakeInvalidMe2100HeadstageSerialNumber
                    (i + 1));

            }
        }

        public void UpdateVisibility()
        {
            foreach (Me2100HeadstageItem item in HsItems)
            {
                item.IsVisible = item.Connected;
            }
        }
    }
}
