/*
 * Holds the setting group and key names that are read at run time, plus an ambient flag that demo
 * seeding can switch on for the current asynchronous flow only.
 */
namespace SaudiOperationsCRM.Infrastructure.ZATCA;

/// <summary>
/// Runtime-configurable ZATCA behaviour that staff control from Admin → ZATCA without editing
/// config. Stored as plain setting rows; never secrets.
/// </summary>
public static class ZatcaSettings
{
    public const string Group = "Zatca";

    /// <summary>When enabled, invoices finalise (QR + issue) even if clearance fails; status ClearanceFailed.</summary>
    public const string AllowIssuanceWithoutClearanceKey = "AllowIssuanceWithoutClearance";

    /// <summary>
    /// An AsyncLocal value flows into awaited and child calls, but changes made inside a child do
    /// not flow back to its caller, so concurrent requests each see their own flag.
    /// </summary>
    private static readonly System.Threading.AsyncLocal<bool> DemoOverride = new();

    internal static bool IsDemoOverrideActive => DemoOverride.Value;

    /// <summary>
    /// Scoped, call-path-local override used by demo seeding only, so demo data can show the
    /// accept-and-proceed path without touching any live setting or leaking past the current call.
    /// </summary>
    public static System.IDisposable AllowForDemoData()
    {
        // Saving the prior value lets nested scopes unwind correctly: disposing an inner scope
        // puts back true, not false, while an outer scope is still open.
        var previous = DemoOverride.Value;
        DemoOverride.Value = true;
        return new Restore(() => DemoOverride.Value = previous);
    }

    private sealed class Restore(System.Action action) : System.IDisposable
    {
        public void Dispose() => action();
    }
}
