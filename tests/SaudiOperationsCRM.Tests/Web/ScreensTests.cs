/* The existing screens open on the seeded demo data and show its key content: users, a receipt, the
   aging, a rental's details, the hotels and the booking lists of each division. */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SaudiOperationsCRM.Application.Features.Payments;
using SaudiOperationsCRM.Infrastructure.Persistence;
using SaudiOperationsCRM.Tests.Support;

namespace SaudiOperationsCRM.Tests.Web;

[Collection(AppCollection.Name)]
public sealed class ScreensTests(AppFactory app)
{
    [Fact]
    public async Task Existing_screens_open_on_demo_data()
    {
        var pages = new List<(string Url, string Content)> { ("/Users", AppFactory.AdminEmail) };
        using (var scope = app.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
            var payment = await db.Payments.OrderBy(p => p.Id).Select(p => new { p.Id, p.ReceiptNumber }).FirstAsync();
            pages.Add(($"/Payments/Receipt/{payment.Id}", payment.ReceiptNumber));
            var aging = await scope.ServiceProvider.GetRequiredService<IPaymentQueries>().GetAgingAsync(null);
            pages.Add(("/Payments/Aging", aging[0].CustomerName));
            var rental = await db.RentalBookings.OrderBy(b => b.Id).Select(b => new { b.Id, b.BookingNumber }).FirstAsync();
            pages.Add(($"/AutoRental/Details/{rental.Id}", rental.BookingNumber));
            pages.Add(("/HotelChauffeur/Hotels", await db.Hotels.Select(h => h.NameEn).FirstAsync()));
            pages.Add(("/AutoRental", await db.RentalBookings.OrderByDescending(b => b.Id).Select(b => b.BookingNumber).FirstAsync()));
            pages.Add(("/Chauffeur", await db.ChauffeurBookings.OrderByDescending(b => b.Id).Select(b => b.BookingNumber).FirstAsync()));
            pages.Add(("/Travel", await db.TravelBookings.OrderByDescending(b => b.Id).Select(b => b.BookingNumber).FirstAsync()));
            pages.Add(("/HotelChauffeur", await db.HotelBookings.OrderByDescending(b => b.Id).Select(b => b.BookingNumber).FirstAsync()));
        }

        using var client = await app.SignInAsync();
        foreach (var (url, content) in pages)
        {
            using var response = await client.GetAsync(url);
            Assert.True(response.StatusCode == HttpStatusCode.OK, $"{url}: {response.StatusCode}");
            Assert.Contains(WebUtility.HtmlEncode(content), await response.Content.ReadAsStringAsync());
        }
    }
}
