namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// Whether a permission entry is given to a user or a group.
    /// </summary>
    public enum PrincipalType
    {
        User,
        Group,
        // Kinds a governance permission report tells apart; None marks no principal.
        None,
        SPGroup,
        SharingLink,
        SharingLinkGuest,
        // A SharePoint group the security manager creates (a site's default groups).
        SecurityGroup,
        // The Security Manager's names: a SharePoint group is the Group kind; All asks a picker for every kind.
        All,
        SharePointGroup = Group,
        // A user of a SharePoint site (the pickers' name for User).
        SPUser = User,
        // A mail distribution list (the user pickers may offer them); explicit, after All.
        DistributionList = 8,
        // The membership picker's name for every kind.
        AllPrincipals = All,
        // A person outside the organisation, invited by e-mail (sharing sends the invitation).
        External = 9,
        // The grant permissions view's names.
        USER = User,
        GROUP = Group,
        SKDISTRIBUTIONLIST = DistributionList,
        EXTERNAL = External
    }
}
