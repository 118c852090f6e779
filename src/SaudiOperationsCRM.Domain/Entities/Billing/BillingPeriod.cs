/*
 * Describes a billing window that an invoice may reference by id. Invoice takes its own period
 * dates from the range passed to CreateDraft, not from this record.
 */
using SaudiOperationsCRM.Domain.Common;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Domain.Entities.Billing;

/// <summary>
/// A named billing window with a start and end date.
/// </summary>
public class BillingPeriod : AuditableEntity
{
    public string Name { get; set; } = string.Empty;
    public DateOnly StartDate { get; set; }
    public DateOnly EndDate { get; set; }
    public BillingPeriodStatus Status { get; set; } = BillingPeriodStatus.Open;
}
