/*
 * Defines credit and debit note commands, each naming an invoice, a reason and note lines, both
 * requiring the same adjustments permission and returning NoteResultDto.
 */
using SaudiOperationsCRM.Application.Behaviors;
using SaudiOperationsCRM.Application.Messaging;

namespace SaudiOperationsCRM.Application.Features.Payments;

[RequirePermission("Payments.Adjustments")]
public sealed record IssueCreditNoteCommand(int InvoiceId, string Reason,
    IReadOnlyList<NoteLineInput> Lines) : ITransactionalCommand<NoteResultDto>;

[RequirePermission("Payments.Adjustments")]
public sealed record IssueDebitNoteCommand(int InvoiceId, string Reason,
    IReadOnlyList<NoteLineInput> Lines) : ITransactionalCommand<NoteResultDto>;
