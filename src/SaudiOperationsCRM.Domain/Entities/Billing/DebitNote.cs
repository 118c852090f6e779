/*
 * Debit note type. Create binds a draft to an issued invoice, and Issue locks the note before
 * passing its total to the invoice's debit-note handling.
 */
namespace SaudiOperationsCRM.Domain.Entities.Billing;

/// <summary>
/// Debit note issued against an invoice — increases what the customer owes after
/// the invoice was issued.
/// </summary>
public class DebitNote : AdjustmentNoteBase<DebitNoteLine>
{
    private DebitNote() { }

    public static DebitNote Create(string draftReference, Invoice invoice, DateOnly date, string reason)
    {
        var note = new DebitNote();
        note.Initialize(draftReference, invoice, date, reason);
        return note;
    }

    public void Issue(string number, string user, DateTime utcNow)
    {
        MarkIssued(number, user, utcNow);
        // Reached only after MarkIssued succeeds, when the lines and therefore the total can no
        // longer change.
        Invoice.ApplyDebitNote(TotalAmount);
    }
}
