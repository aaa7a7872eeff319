namespace BranelorUserControls.Mea9WellArraySelector
{
    /// <summary>
    /// The well selection of a 9-well MEA.
    /// </summary>
    public class Mea9WellArraySelectorViewModel : WellArraySelectorViewModel
    {
        public Mea9WellArraySelectorViewModel()
            : base(9)
        {
        }

        private object selector;

        /// <summary>
        /// The control that shows the selection (kept as object, so that the view model loads
        /// where WPF is missing).
        /// </summary>
        public Mea9WellArraySelector Selector => (Mea9WellArraySelector)selector;

        public void SetMea9WellArraySelector(Mea9WellArraySelector selector)
        {
            this.selector = selector;
        }
    }
}
