/*
 * Holds the list of hardware filter configurations shown by the filter-info dialog, together with
 * derived values for the empty case. A missing list counts as empty, and EmptyString gives the
 * message to show then. The close command is static, so one instance serves every dialog and
 * closes whichever window is passed to it as the parameter.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using JaldeVia;
using BranelorUserControls.DisplayLayoutControl;
using WpfTools.MVVM;

namespace AlnoTra.SysaLio.HardwareInfoDialog
{
    /// <summary>
    /// View model for hardware filter information.
    /// </summary>
    public class FilterInfoViewModel : ViewModelBase
    {
        private List<HardwareFilterInfo> mFilterInfoList;

        public List<HardwareFilterInfo> FilterInfoList
        {
            get
            {
                return this.mFilterInfoList;
            }
            set
            {
                this.mFilterInfoList = value;
            }
        }

        // Begin Empty Case
        public int FilterInfoCount
        {
            get
            {
                // A null list counts as zero entries, so IsEmptyList is true both for null and for
                // an empty list.
                if (FilterInfoList == null)
                {
                    return 0;
                }
                else
                {
                    return FilterInfoList.Count;
                }
            }
        }

        public bool IsEmptyList
        {
            get
            {
                return FilterInfoCount == 0;
            }
        }

        public string EmptyString
        {
            get
            {
                // This fixed text is returned whether or not the list is empty; the caller decides
                // when to show it.
                return "No filter configuration found";

            }
        }
        // End Empty Case

        #region Constructor

        /// <summary>
            /// Initializes a new instance of the <see cref="FilterInfoViewModel"/> class.
            /// </summary>
        public FilterInfoViewModel()
        {
        }

        #endregion Constructor

        #region commands

        /// <summary>
        /// Static and readonly, so all instances share it. The command parameter must be the Window
        /// to close, or the cast throws, and the command can always execute.
        /// </summary>
        public static readonly ICommand CloseCommand = new ActionCommand(
            o =>
            {
                var window = (Window)o;
                window.Close();
            },
            o => true);
        #endregion
    }
}
