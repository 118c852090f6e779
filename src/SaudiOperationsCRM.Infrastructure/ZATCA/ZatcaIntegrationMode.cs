/*
 * Enumerates the e-invoicing connection modes, each with a fixed integer value.
 */
namespace SaudiOperationsCRM.Infrastructure.ZATCA;

public enum ZatcaIntegrationMode
{
    /// <summary>
    /// As the zero value, this is what an unset mode defaults to.
    /// </summary>
    Disabled = 0,
    Sandbox = 1,
    Simulation = 2,
    Production = 3
}
