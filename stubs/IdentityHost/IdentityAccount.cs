// Stand-in for an account of the Microsoft identity platform: a user of a tenant with its password.
namespace IdentityHost
{
    public class IdentityAccount
    {
        public string UserPrincipalName { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }
        public string ObjectId { get; set; }
        public string TenantId { get; set; }
    }
}
