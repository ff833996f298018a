namespace Lorlaren.Billing.Shared.Auth
{
    public static class AuthSetup
    {
        /// <summary>
        /// Scopes asked for beside openid and profile: the e-mail and the realm roles.
        /// </summary>
        public static List<string> DefaultClientScopes { get; } = new() { "email", "roles" };

        /// <summary>
        /// The sign-in realm of an environment. Every environment signs in with the realm that the app's own
        /// host serves, so the authority is relative: "/realms/lorlaren".
        /// </summary>
        public static (string authority, string realm, string clientId) GetAuthInfo(this string environment)
            => ("", "lorlaren", "billing-portal");
    }
}
