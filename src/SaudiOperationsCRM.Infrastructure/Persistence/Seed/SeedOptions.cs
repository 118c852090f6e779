/*
 * Holds the demo seeding settings; DemoData defaults to false, and the password and admin e-mail
 * stay null unless set.
 */
namespace SaudiOperationsCRM.Infrastructure.Persistence.Seed;

public sealed class SeedOptions
{
    public bool DemoData { get; set; }
    public string DefaultPassword { get; set; } = default!;
    public string AdminEmail { get; set; } = default!;
    public string UserEmailDomain { get; set; } = "demo.saudiops.local";
    public int DemoBookingsPerDivision { get; set; } = 84;
}
