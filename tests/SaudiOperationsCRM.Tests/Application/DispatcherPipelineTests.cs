/* The dispatcher's pipeline as the app's container joins it: the permission check, the validators
   and the transaction around transactional commands. */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Payments;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Infrastructure.Persistence;
using SaudiOperationsCRM.Tests.Support;

namespace SaudiOperationsCRM.Tests.Application;

/// <summary>
/// Classes in the same xUnit collection share this one AppFactory instance and run one after
/// another. Rows that one test saves stay in the shared database for the others.
/// </summary>
[Collection(AppCollection.Name)]
public sealed class DispatcherPipelineTests(AppFactory app)
{
    /// <summary>
    /// These sign-ins are passed to AsUserAsync. The first test shows that the Finance user holds
    /// Permissions.AdjustmentsManage and the Accountant user does not.
    /// </summary>
    private const string Finance = "waleed.shamrani@demo.saudiops.local";
    private const string Accountant = "dana.juhani@demo.saudiops.local";

    /// <summary>
    /// The dispatcher comes from the scope that AsUserAsync or AsJobAsync hands in, so the command
    /// runs as whoever that scope stands for. Everything the pipeline does happens inside this one
    /// SendAsync call.
    /// </summary>
    private static Task<T> Send<T>(IServiceProvider sp, ICommand<T> command)
        => sp.GetRequiredService<IDispatcher>().SendAsync(command);

    [Fact]
    public async Task Command_is_refused_without_its_permission_rejected_when_invalid_and_committed_when_valid()
    {
        // The customer is set up in a job scope rather than as a signed-in user. The returned id
        // then keeps every check below to rows of this customer alone.
        var customerId = await app.Services.AsJobAsync("tests", sp => sp.RegisterCustomerAsync("Pipeline Test Co"));
        var valid = new PostLedgerAdjustmentCommand(customerId, true, 125.50m, "Goodwill credit");

        // This command is valid, so the permission check is the only thing that can refuse it. The
        // error message has to name the missing permission.
        var forbidden = await Assert.ThrowsAsync<ForbiddenAccessException>(
            () => app.Services.AsUserAsync(Accountant, sp => Send(sp, valid)));
        Assert.Contains(Permissions.AdjustmentsManage, forbidden.Message);

        // Amount 0 and an empty Reason break one rule each. Both keys come back in a single
        // exception. The keys are sorted, so the order in which the validators report them does
        // not matter.
        var invalid = await Assert.ThrowsAsync<ValidationFailedException>(
            () => app.Services.AsUserAsync(Finance, sp => Send(sp, valid with { Amount = 0, Reason = "" })));
        Assert.Equal(["Amount", "Reason"], invalid.Errors.Keys.Order());

        // This is the only send that reaches the handler, so the single ledger row checked below
        // also shows that the two refused sends saved nothing.
        var entry = await app.Services.AsUserAsync(Finance, sp => Send(sp, valid));
        Assert.Equal(125.50m, entry.Credit);
        await app.Services.AsJobAsync("tests", async sp =>
        {
            // The row is read through a new job scope's ApplicationDbContext, so it shows what was
            // committed, not what the user's scope still tracks.
            var rows = await sp.GetRequiredService<ApplicationDbContext>().CustomerLedgers
                .Where(l => l.CorporateCustomerId == customerId).ToListAsync();
            var row = Assert.Single(rows);
            // CreatedBy holds the Finance sign-in, so the audit field is stamped from the user of
            // the sending scope.
            Assert.Equal((entry.Reference, Finance), (row.ReferenceNumber, row.CreatedBy));
            return true;
        });
    }

    [Fact]
    public async Task Transactional_command_that_fails_leaves_nothing_it_saved_and_a_good_one_commits()
    {
        // A new customer per test means the payment count for this customer starts at zero.
        var customerId = await app.Services.AsJobAsync("tests", sp => sp.RegisterCustomerAsync("Rollback Test Co"));
        // The handler saves the payment before it finds the named invoice is not open, then throws.
        var payment = new RecordPaymentCommand(customerId, new DateOnly(2026, 1, 5), PaymentMethod.Cash, 500m,
            null, null, null, [new AllocationInput(int.MaxValue, 100m)]);

        // The invoice id int.MaxValue names no open invoice. A count of zero on the next line
        // shows that the transaction rolled back the payment the handler had already saved.
        await Assert.ThrowsAsync<BusinessRuleException>(() => app.Services.AsUserAsync(Finance, sp => Send(sp, payment)));
        Assert.Equal(0, await app.Services.AsJobAsync("tests", sp => PaymentsOf(sp, customerId)));

        // Without allocations the whole 500 stays unallocated. The count then rises to exactly 1,
        // because the failed attempt left no row.
        var receipt = await app.Services.AsUserAsync(Finance, sp => Send(sp, payment with { Allocations = [] }));
        Assert.Equal((500m, 500m), (receipt.Amount, receipt.Unallocated));
        Assert.Equal(1, await app.Services.AsJobAsync("tests", sp => PaymentsOf(sp, customerId)));
    }

    /// <summary>
    /// The count runs in its own scope and is filtered by customer, so payments made by other tests
    /// don't change it.
    /// </summary>
    private static Task<int> PaymentsOf(IServiceProvider sp, int customerId)
        => sp.GetRequiredService<ApplicationDbContext>().Payments.CountAsync(p => p.CorporateCustomerId == customerId);
}
