namespace BranelorUserControls.Mea6WellArraySelector
{
    /// <summary>
    /// The well selection of a 6-well MEA.
    /// </summary>
    public class Mea6WellArraySelectorViewModel : WellArraySelectorViewModel
    {
        public Mea6WellArraySelectorViewModel()
            : base(6)
        {
        }

        private object selector;

        /// <summary>
        /// The control that shows the selection (kept as object, so that the view model loads
        /// where WPF is missing).
        /// </summary>
        public Mea6WellArraySelector Selector => (Mea6WellArraySelector)selector;

        public void SetMea6WellArraySelector(Mea6WellArraySelector selector)
        {
            this.selector = selector;
        }
    }
}
