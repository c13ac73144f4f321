namespace Cyrenex.SPMigrator.SKModels.Teams
{
    /// <summary>
    /// What the signed-in user is in a source team before its migration: an owner already, or an owner
    /// added for the migration (temporary, to be taken out afterwards). A team where the user is neither
    /// can't be read.
    /// </summary>
    public class CurrentUserAddingInfo
    {
        public bool IsTeamOwner { get; set; }
        public bool IsTemporaryOwner { get; set; }
    }
}
