namespace HolodeckClient.User.TabViewModel
{
    /// <summary>
    /// One entry of the role list. A struct, so that default(UserRoleDisplay) stands for "no role".
    /// </summary>
    public struct UserRoleDisplay
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }
}
