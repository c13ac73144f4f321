namespace Cyrenex.SPMigrator.SKModels
{
    /// <summary>
    /// A Slack member's stored sign-in: the member (UserId) and the token it signed in with, kept
    /// encrypted at rest (decrypted through EncryptionService before use).
    /// </summary>
    public class SlackDBUser
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string AccessToken { get; set; }
    }
}
