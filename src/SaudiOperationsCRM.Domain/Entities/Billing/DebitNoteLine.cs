/*
 * Debit note line, linked to its parent note by DebitNoteId.
 */
namespace SaudiOperationsCRM.Domain.Entities.Billing;

public class DebitNoteLine : AdjustmentNoteLine
{
    public int DebitNoteId { get; set; }
}
