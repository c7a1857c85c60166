namespace HolodeckControlCenter_UserInterface
{
    /// <summary>
    /// What MessageBoxHCC shows, and what the user typed into its password or input box.
    /// </summary>
    public class MessageBoxHCCModel
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public bool ShowNoButton { get; set; }
        public bool ShowPasswordInputBox { get; set; }
        public bool ShowInputBox { get; set; }
        public string InputBoxLabelText { get; set; }
        public string InputText { get; set; }
        public string Password { get; set; }
    }
}
