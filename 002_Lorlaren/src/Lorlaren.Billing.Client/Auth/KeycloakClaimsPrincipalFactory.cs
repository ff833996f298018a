/*
 * After the base factory builds the principal, reads role arrays from the account's extra
 * properties and adds each name as a claim of the identity's role type.
 */
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication.Internal;

namespace Lorlaren.Billing.Client.Auth;

/// <summary>
/// A Keycloak realm puts the user's roles in realm_access.roles and, per client, in
/// resource_access.&lt;client&gt;.roles; each becomes a role claim, so IsInRole answers from the token.
/// </summary>
public class KeycloakClaimsPrincipalFactory<TAccount> : AccountClaimsPrincipalFactory<TAccount> where TAccount : RemoteUserAccount
{
    public KeycloakClaimsPrincipalFactory(IAccessTokenProviderAccessor accessor) : base(accessor)
    {
    }

    public override async ValueTask<ClaimsPrincipal> CreateUserAsync(TAccount account, RemoteAuthenticationUserOptions options)
    {
        var user = await base.CreateUserAsync(account, options);
        // A null account or an unauthenticated identity gets the base principal back unchanged.
        if (account != null && user.Identity is ClaimsIdentity { IsAuthenticated: true } identity)
        {
            if (account.AdditionalProperties.TryGetValue("realm_access", out var realmAccess) && realmAccess is JsonElement realm)
            {
                AddRoles(identity, realm);
            }
            // Roles from every client entry are merged without the client name. Example:
            // {"billing-portal":{"roles":["admin"]}} adds the role claim "admin".
            if (account.AdditionalProperties.TryGetValue("resource_access", out var resourceAccess) && resourceAccess is JsonElement { ValueKind: JsonValueKind.Object } clients)
            {
                foreach (var client in clients.EnumerateObject())
                {
                    AddRoles(identity, client.Value);
                }
            }
        }
        return user;
    }

    private static void AddRoles(ClaimsIdentity identity, JsonElement access)
    {
        // An entry that is not an object, or whose roles is missing or not an array, adds nothing.
        if (access.ValueKind == JsonValueKind.Object && access.TryGetProperty("roles", out var roles) && roles.ValueKind == JsonValueKind.Array)
        {
            foreach (var role in roles.EnumerateArray())
            {
                // Using the identity's own RoleClaimType lets IsInRole find these claims; a role
                // listed in several entries is added once per entry.
                identity.AddClaim(new Claim(identity.RoleClaimType, role.GetString()));
            }
        }
    }
}
