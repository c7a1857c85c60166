using System.Windows.Input;

namespace HolodeckClient.Applications
{
    /// <summary>
    /// Download command for a holodeck application
    /// </summary>
    public class AppDownloadCommand
    {
        /// <summary>
        /// Indicates the display name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Indicates the URL of the command
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// Command to execute
        /// </summary>
        public ICommand Command { get; set; }
        /// <summary>
        /// Returns this instance
        /// </summary>
        public AppDownloadCommand Itself { get { return this; } }
    }
}
