namespace Cyrenex.SPMigrator.SKModels.Credentials
{
    /// <summary>
    /// A user name and password a connection signs in with. Password is what the sign-in sends;
    /// DecryptedPassword sets and reads the same text (this build keeps no encrypted copy).
    /// </summary>
    public class Basic
    {
        public string UserName { get; set; }
        public string Password { get; set; }

        public string DecryptedPassword
        {
            get => Password;
            set => Password = value;
        }
    }
}
