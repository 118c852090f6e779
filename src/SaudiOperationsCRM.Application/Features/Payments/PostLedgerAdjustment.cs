/*
 * Validates and posts a manual ledger adjustment for one customer. The validator rejects amounts
 * that are not positive or have too many digits, and reasons that are empty or too long. The
 * handler then takes the next ADJ reference number, posts one entry with the amount in either the
 * debit or the credit column, saves, and maps the posted entry to a DTO.
 */
using FluentValidation;
using SaudiOperationsCRM.Application.Behaviors;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Application.Services;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Interfaces;

namespace SaudiOperationsCRM.Application.Features.Payments;

/// <summary>
/// Finance-initiated balance adjustment — posts a single debit or credit
/// entry against the customer's ledger with a mandatory reason.
/// </summary>
[RequirePermission("Payments.Adjustments")]
public sealed record PostLedgerAdjustmentCommand(int CustomerId, bool IsCredit, decimal Amount, string Reason)
    : ITransactionalCommand<LedgerEntryDto>;

public sealed class PostLedgerAdjustmentValidator : AbstractValidator<PostLedgerAdjustmentCommand>
{
    public PostLedgerAdjustmentValidator()
    {
        // Amount must exceed zero and fit in 18 digits with at most 2 decimals; trailing zeros are
        // ignored, so 10.500 passes but 10.005 fails.
        RuleFor(x => x.Amount).GreaterThan(0).PrecisionScale(18, 2, true);
        RuleFor(x => x.Reason).NotEmpty().MaximumLength(500);
    }
}

public sealed class PostLedgerAdjustmentHandler : ICommandHandler<PostLedgerAdjustmentCommand, LedgerEntryDto>
{
    private readonly IApplicationDbContext _db;
    private readonly ILedgerPostingService _ledger;
    private readonly IDocumentNumberGenerator _numbers;
    private readonly IClock _clock;

    public PostLedgerAdjustmentHandler(IApplicationDbContext db, ILedgerPostingService ledger, IDocumentNumberGenerator numbers, IClock clock)
    {
        _db = db; _ledger = ledger; _numbers = numbers; _clock = clock;
    }

    public async Task<LedgerEntryDto> HandleAsync(PostLedgerAdjustmentCommand cmd, CancellationToken ct)
    {
        var reference = await _numbers.NextAsync("ADJ", ct);
        var type = cmd.IsCredit ? LedgerEntryType.AdjustmentCredit : LedgerEntryType.AdjustmentDebit;
        // Exactly one column carries the amount: a credit of 50 posts debit 0 and credit 50, and a
        // debit posts the reverse. The entry is dated with the clock's Riyadh day.
        var entry = await _ledger.PostAsync(
            cmd.CustomerId, type, "Adjustment", 0, reference, cmd.Reason,
            cmd.IsCredit ? 0m : cmd.Amount, cmd.IsCredit ? cmd.Amount : 0m, _clock.TodayInRiyadh, ct);

        await _db.SaveChangesAsync(ct);
        return new LedgerEntryDto(entry.EntryDate, entry.EntryType, entry.ReferenceNumber, entry.Description, entry.Debit, entry.Credit, entry.RunningBalance);
    }
}
