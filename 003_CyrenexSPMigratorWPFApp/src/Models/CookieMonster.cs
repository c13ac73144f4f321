namespace Cyrenex.SPMigrator.WPF.App.Models
{
    /// <summary>
    /// Declares an empty class with no members, so instances carry no state.
    /// </summary>
    public class CookieMonster
    {
    }
}
