/*
 * Credit note type. Create builds a draft bound to an issued invoice, and Issue numbers and locks
 * the note, then hands its total to the invoice's credit-note handling.
 */
namespace SaudiOperationsCRM.Domain.Entities.Billing;

/// <summary>
/// Credit note issued against an invoice — reverses part or all of the invoiced
/// amounts.
/// </summary>
public class CreditNote : AdjustmentNoteBase<CreditNoteLine>
{
    private CreditNote() { }

    public static CreditNote Create(string draftReference, Invoice invoice, DateOnly date, string reason)
    {
        var note = new CreditNote();
        note.Initialize(draftReference, invoice, date, reason);
        return note;
    }

    public void Issue(string number, string user, DateTime utcNow)
    {
        MarkIssued(number, user, utcNow);
        // Runs after MarkIssued, so a note that is not a draft, or has no lines, throws before the
        // invoice is touched.
        Invoice.ApplyCreditNote(TotalAmount);
    }
}

public class CreditNoteLine : AdjustmentNoteLine
{
    public int CreditNoteId { get; set; }
}
