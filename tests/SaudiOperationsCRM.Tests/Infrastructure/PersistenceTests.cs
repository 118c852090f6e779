/* What the database context and the document number generator do on every save: audit stamps,
   booking status history, the soft-delete filter, and numbering per document type. */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SaudiOperationsCRM.Application.Features.Chauffeur;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Domain.Exceptions;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Infrastructure.Persistence;
using SaudiOperationsCRM.Tests.Support;

namespace SaudiOperationsCRM.Tests.Infrastructure;

/// <summary>
/// Tests in this collection share one AppFactory and its database, so the rows created here remain
/// for the others.
/// </summary>
[Collection(AppCollection.Name)]
public sealed class PersistenceTests(AppFactory app)
{
    /// <summary>
    /// The concrete ApplicationDbContext is used here because the tests need ServiceStatusHistory
    /// and IgnoreQueryFilters.
    /// </summary>
    private static ApplicationDbContext Db(IServiceProvider sp) => sp.GetRequiredService<ApplicationDbContext>();

    [Fact]
    public async Task Saving_a_booking_stamps_who_and_when_and_records_each_status_change()
    {
        // The start is taken one second early, so a CreatedAt stamped in the same instant still
        // falls in range.
        var started = DateTime.UtcNow.AddSeconds(-1);
        // The job name given to AsJobAsync is the user that the save stamps into CreatedBy,
        // UpdatedBy and ChangedBy.
        var id = await app.Services.AsJobAsync("audit.job", async sp =>
        {
            var customer = await Db(sp).CorporateCustomers.FirstAsync(c => c.Status == CustomerStatus.Active);
            var chauffeur = sp.GetRequiredService<IChauffeurService>();
            var bookingId = await chauffeur.CreateAsync(new CreateChauffeurRequest(customer.Id, "Audit Passenger", null, 1,
                "Airport", "Office", DateTime.UtcNow.AddDays(40), ChauffeurServiceBasis.Hourly, 3, 150, 0, null, null));
            // The expected history shows that CreateAsync leaves the booking confirmed, so this
            // cancel is the move from Confirmed.
            await chauffeur.CancelAsync(bookingId, "Trip called off");
            return bookingId;
        });

        // A second job reads through a new scope, so the values checked come from the database and
        // not from entities tracked by the first job.
        await app.Services.AsJobAsync("tests", async sp =>
        {
            var booking = await Db(sp).ChauffeurBookings.SingleAsync(b => b.Id == id);
            Assert.Equal(("audit.job", "audit.job"), (booking.CreatedBy, booking.UpdatedBy));
            Assert.InRange(booking.CreatedAt, started, DateTime.UtcNow);
            Assert.NotNull(booking.UpdatedAt);

            // Rows are ordered by Id to get them in the order they were saved.
            var history = await Db(sp).ServiceStatusHistory
                .Where(h => h.SourceType == booking.SourceType && h.SourceId == id).OrderBy(h => h.Id).ToListAsync();
            Assert.Equal(
                [(null, BookingStatus.Draft), (BookingStatus.Draft, BookingStatus.Confirmed), (BookingStatus.Confirmed, BookingStatus.Cancelled)],
                history.Select(h => (h.FromStatus, h.ToStatus)));
            Assert.All(history, h => Assert.Equal((booking.BookingNumber, "audit.job"), (h.BookingReference, h.ChangedBy)));
            Assert.Equal("Trip called off", history[^1].Reason);
            return true;
        });
    }

    [Fact]
    public async Task Soft_deleted_customer_is_hidden_but_still_blocks_its_CR_number()
    {
        var id = await app.Services.AsJobAsync("tests", async sp =>
        {
            var customerId = await sp.RegisterCustomerAsync("Soft Delete Co");
            var db = Db(sp);
            (await db.CorporateCustomers.SingleAsync(c => c.Id == customerId)).IsDeleted = true;
            // Setting IsDeleted and saving keeps the row in the table; only the query filter hides
            // it.
            await db.SaveChangesAsync();
            return customerId;
        });

        await app.Services.AsJobAsync("tests", async sp =>
        {
            Assert.False(await Db(sp).CorporateCustomers.AnyAsync(c => c.Id == id));
            // IgnoreQueryFilters reaches the hidden row, which gives the CR number to register
            // again.
            var hidden = await Db(sp).CorporateCustomers.IgnoreQueryFilters().SingleAsync(c => c.Id == id);
            // The duplicate check still counts the soft-deleted customer and reports the code
            // "Customer.Duplicate".
            var duplicate = await Assert.ThrowsAsync<BusinessRuleException>(() => sp.GetRequiredService<ICustomerService>()
                .RegisterAsync(new RegisterCustomerRequest("Again", "Again", hidden.CrNumber, "300000000000003",
                    CustomerCategory.Corporate, 30, PricingMode.TaxExclusive, null, null, null, null)));
            Assert.Equal("Customer.Duplicate", duplicate.Code);
            return true;
        });
    }

    [Fact]
    public async Task Document_numbers_run_on_per_type_and_concurrent_callers_never_share_one()
    {
        // Numbers carry the current year taken from the Riyadh date, so the expected strings are
        // built from it.
        var year = app.Services.GetRequiredService<IClock>().TodayInRiyadh.Year;
        Task<string> Next(string type) => app.Services.AsJobAsync("tests",
            sp => sp.GetRequiredService<IDocumentNumberGenerator>().NextAsync(type));

        // Each type keeps its own counter: TSTB starts at 000001 while TSTA is already at 000002.
        Assert.Equal($"TSTA-{year}-000001", await Next("TSTA"));
        Assert.Equal($"TSTA-{year}-000002", await Next("TSTA"));
        Assert.Equal($"TSTB-{year}-000001", await Next("TSTB"));
        Assert.Equal($"TSTA-{year}-000003", await Next("TSTA"));

        // Six callers run in parallel; once sorted they must be exactly 1 to 6, with no gap and no
        // number repeated.
        var concurrent = await Task.WhenAll(Enumerable.Range(0, 6).Select(_ => Task.Run(() => Next("TSTC"))));
        Assert.Equal(Enumerable.Range(1, 6).Select(n => $"TSTC-{year}-{n:D6}"), concurrent.Order());
    }
}
