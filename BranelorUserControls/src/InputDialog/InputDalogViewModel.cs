using WpfTools.MVVM;

namespace BranelorUserControls.InputDialog
{
    /// <summary>
    /// What the input dialog asks for (PromptText, with or without a title) and the text the user
    /// enters (InputText).
    /// </summary>
    public class InputDalogViewModel : ViewModelBase
    {
        private string inputText;

        public bool TitleVisible { get; set; } = true;

        public string PromptText { get; set; }

        public string InputText
        {
            get => inputText;
            set
            {
                inputText = value;
                OnChanged(nameof(InputText));
            }
        }
    }
}
