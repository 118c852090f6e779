/*
 * Defines the claim type strings for user permission and full-name claims.
 */
namespace SaudiOperationsCRM.Infrastructure.Identity;

public static class CustomClaimTypes
{
    public const string Permission = "permission";
    public const string FullName = "full_name";
}
