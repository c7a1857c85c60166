namespace SharedClasses.Applications
{
    /// <summary>
    /// A role an application offers: its name and the rights level it needs.
    /// </summary>
    public class UserRole
    {
        public string Name { get; set; }
        public int Level { get; set; }
    }
}
