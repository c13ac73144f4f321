namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>An object saved among others in one file, found again by its key.</summary>
    public interface IKeyedObject
    {
        string Key { get; set; }
    }
}
