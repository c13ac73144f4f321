namespace Cyrenex.SPMigrator.SKModels.Alfresco
{
    /// <summary>
    /// A connection to an Alfresco repository.
    /// </summary>
    public class AlfrescoConnection
    {
        /// <summary>Address of the Alfresco site.</summary>
        public string SiteUrl { get; set; }

        /// <summary>Identifies the connection in the lists and messages that name it.</summary>
        public string Id { get; set; }

        /// <summary>The account the repository is logged in to with.</summary>
        public string UserName { get; set; }

        public string Password { get; set; }

        private bool? _isNew;

        /// <summary>The blank entry of a connection list, which asks for a new connection when chosen: no site URL, unless set otherwise.</summary>
        public bool IsNew
        {
            get => _isNew ?? string.IsNullOrEmpty(SiteUrl);
            set => _isNew = value;
        }
    }
}
