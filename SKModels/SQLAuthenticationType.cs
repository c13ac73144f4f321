namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>How the database sign-in reaches SQL Server: Local with the Windows account, Azure with a SQL login (user name and password).</summary>
    public enum SQLAuthenticationType
    {
        Local,
        Azure
    }
}
