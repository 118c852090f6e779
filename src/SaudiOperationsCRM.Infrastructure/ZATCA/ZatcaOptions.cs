/*
 * Holds the tax-authority integration settings: Mode picks which of the three configured gateway
 * addresses BaseUrl returns.
 */
namespace SaudiOperationsCRM.Infrastructure.ZATCA;

public sealed class ZatcaOptions
{
    public ZatcaIntegrationMode Mode { get; set; }

    public string SandboxBaseUrl { get; set; } = "https://gw-fatoora.zatca.gov.sa/e-invoicing/developer-portal";
    public string SimulationBaseUrl { get; set; } = "https://gw-fatoora.zatca.gov.sa/e-invoicing/simulation";
    public string ProductionBaseUrl { get; set; } = "https://gw-fatoora.zatca.gov.sa/e-invoicing/core";

    public bool RequireClearanceForStandardInvoices { get; set; } = true;

    /// <summary>
    /// Disabled, or any value outside the enum, yields an empty string, so no mode but Sandbox,
    /// Simulation or Production gets a gateway address.
    /// </summary>
    public string BaseUrl => Mode switch
    {
        ZatcaIntegrationMode.Sandbox => SandboxBaseUrl,
        ZatcaIntegrationMode.Simulation => SimulationBaseUrl,
        ZatcaIntegrationMode.Production => ProductionBaseUrl,
        _ => string.Empty
    };

    /// <summary>Previous invoice hash used for the first invoice in the chain.</summary>
    public const string InitialPreviousInvoiceHash = "NWZlY2ViNjZmZmM4NmYzOGQ5NTI3ODZjNmQ2OTZjNzljMmRiYzIzOWRkNGU5MWI0NjcyOWQ3M2EyN2ZiNTdlOQ==";
}
