namespace Briraria.Platform.Metadata
{
    /// <summary>
    /// The database engines a data context can run on.
    /// </summary>
    public enum HbmProviderType
    {
        MsSql,
        PostgreSql,
        Oracle
    }
}
