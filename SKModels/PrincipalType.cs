namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Whether a permission entry is given to a user or a group. The pickers ask for a combination
    /// of kinds (User | SecurityGroup ...), so each kind is a flag of its own.
    /// </summary>
    [System.Flags]
    public enum PrincipalType
    {
        User = 1,
        Group = 2,
        // Kinds a governance permission report tells apart; None marks no principal.
        None = 0,
        SPGroup = 4,
        SharingLink = 8,
        SharingLinkGuest = 16,
        // A SharePoint group the security manager creates (a site's default groups).
        SecurityGroup = 32,
        // The Security Manager's names: a SharePoint group is the Group kind; All asks a picker for every kind.
        All = User | Group | SPGroup | SecurityGroup | DistributionList,
        SharePointGroup = Group,
        // A user of a SharePoint site (the pickers' name for User).
        SPUser = User,
        // A mail distribution list (the user pickers may offer them).
        DistributionList = 64,
        // The membership picker's name for every kind.
        AllPrincipals = All,
        // A person outside the organisation, invited by e-mail (sharing sends the invitation).
        External = 128,
        // The grant permissions view's names.
        USER = User,
        GROUP = Group,
        SKDISTRIBUTIONLIST = DistributionList,
        EXTERNAL = External
    }
}
