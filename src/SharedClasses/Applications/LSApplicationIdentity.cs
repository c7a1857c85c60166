namespace SharedClasses.Applications
{
    /// <summary>
    /// Contents of the ApplicationIdentity.cfg beside an application's executable.
    /// </summary>
    public class LSApplicationIdentity
    {
        public string Name { get; set; }
        public string ID { get; set; }
        public string Company { get; set; }
        public string Version { get; set; }
        public string Icon { get; set; }
        public UserRole[] UserRoles { get; set; }
    }
}
