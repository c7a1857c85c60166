using SharedClasses.Applications;
using System.Xml.Serialization;

namespace HolodeckClient.Applications
{
    /// <summary>
    /// Describes an installable application. It is XML-serializable, and isRunning is left out of
    /// serialization because it is runtime state only.
    /// </summary>
    public class LSApplication
    {
        /// <summary>
        /// Name of the application
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// ID of the application
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Version of the application
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Company who created the application
        /// </summary>
        public string Company { get; set; }
        /// <summary>
        /// User roles of the application
        /// </summary>
        public UserRole[] UserRoles { get; set; }
        /// <summary>
        /// Icon of the application
        /// </summary>
        public string Icon { get; set; }
        /// <summary>
        /// Path of the application
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Indicates if the application is currently running
        /// </summary>
        [XmlIgnore]
        public bool isRunning { get; set; }
        /// <summary>
        /// Name of the application combined with the version
        /// </summary>
        public string NameAndVersion { get { return string.Format("{0} ({1})", Name, Version); } }

        /// <summary>
        /// Overwrite
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Same text as NameAndVersion, for example "Viewer (1.2)", so list items and bound
            // labels match.
            return string.Format("{0} ({1})", Name, Version);
        }

    }

    /// <summary>
    /// Server Application tpye
    /// </summary>
    public class LSServerApplication
    {
        /// <summary>
        /// Lower-case public fields, unlike LSApplication. These names are assumed to match the
        /// server's payload keys.
        /// </summary>
        public string id;
        public string name;
        public string icon;
        public string version;
        public string company;
    }
}
