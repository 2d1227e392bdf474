namespace AM.Utilities
{
    public enum Authentication
    {
        Windows,
        SQL
    }

    /// <summary>
    /// Domain User -- DomainName\UserName
    /// UPN User -- UserName@DomainName, see more @http://msdn.microsoft.com/en-us/library/ms755261.aspx
    /// </summary>
    public enum UserAccountFormat
    {
        DomainUser,
        UPN
    }
}
