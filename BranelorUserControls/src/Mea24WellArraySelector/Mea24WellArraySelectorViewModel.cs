namespace BranelorUserControls.Mea24WellArraySelector
{
    /// <summary>
    /// The well selection of a 24-well MEA.
    /// </summary>
    public class Mea24WellArraySelectorViewModel : WellArraySelectorViewModel
    {
        public Mea24WellArraySelectorViewModel()
            : base(24)
        {
        }

        private object selector;

        /// <summary>
        /// The control that shows the selection (kept as object, so that the view model loads
        /// where WPF is missing).
        /// </summary>
        public Mea24WellArraySelector Selector => (Mea24WellArraySelector)selector;

        public void SetMea24WellArraySelector(Mea24WellArraySelector selector)
        {
            this.selector = selector;
        }
    }
}
