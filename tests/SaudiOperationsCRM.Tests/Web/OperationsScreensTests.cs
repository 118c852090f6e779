/* The dashboard, the service-transaction list and the fleet screens through the app: filters, fleet
   records and their statuses, and the availability JSON that leaves booked and sold vehicles out. */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SaudiOperationsCRM.Application.Interfaces;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Tests.Support;

namespace SaudiOperationsCRM.Tests.Web;

[Collection(AppCollection.Name)]
public sealed partial class OperationsScreensTests(AppFactory app)
{
    /// <summary>
    /// Depends on the seeded bookings: customer 1 must hold some bookings but not all of them.
    /// </summary>
    [Fact]
    public async Task Dashboard_counts_all_bookings_and_confirmed_ones_and_narrows_them_to_the_chosen_customer()
    {
        using var client = await app.SignInAsync();
        var page = await client.GetStringAsync("/Dashboard");
        // The unfiltered total from the Bookings card, used below as the upper bound for the
        // narrowed count.
        var all = int.Parse(Bookings().Match(page).Groups[1].Value);
        // Each division card's "N confirmed" is what the same window filtered on Confirmed counts.
        var cards = DivisionCounts().Matches(page);
        // Guards the comparison below, which would pass with no cards at all.
        Assert.NotEmpty(cards);
        // Each card's confirmed count (group 2) must equal that card's total (group 1) when the
        // Confirmed filter is on. A card reading "12 bookings · 5 confirmed" should read "5
        // bookings · ..." under the filter. Cards are compared in page order.
        Assert.Equal(cards.Select(m => m.Groups[2].Value),
            DivisionCounts().Matches(await client.GetStringAsync("/Dashboard?BookingStatus=Confirmed")).Select(m => m.Groups[1].Value));
        var one = await client.GetStringAsync("/Dashboard?CustomerId=1");
        // The customer filter is echoed as the selected option of the customer dropdown.
        Assert.Contains("<option value=\"1\" selected=\"selected\">", one);
        // The range 1..all-1 proves the filter narrowed the count: customer 1 has at least one
        // booking but not every one.
        Assert.InRange(int.Parse(Bookings().Match(one).Groups[1].Value), 1, all - 1);
    }

    [Fact]
    public async Task Operations_list_filters_by_division()
    {
        using var client = await app.SignInAsync();
        // DivisionCell takes the cell that follows a link cell, which these tests treat as the
        // division column.
        var divisions = DivisionCell().Matches(await client.GetStringAsync("/Operations?Division=Travel"))
            .Select(m => m.Groups[1].Value).ToList();
        // Guards the All check, which would pass on an empty list.
        Assert.NotEmpty(divisions);
        Assert.All(divisions, d => Assert.Equal("Travel Agency", d));
    }

    [Fact]
    public async Task Fleet_adds_a_category_vehicle_and_driver_refuses_a_duplicate_plate_and_changes_their_statuses()
    {
        using var client = await app.SignInAsync();
        // Six upper-case hex characters make every name, plate and code in this test unique within
        // the shared database.
        var tag = Guid.NewGuid().ToString("N")[..6].ToUpperInvariant();
        async Task<string> Post(string action, Dictionary<string, string> fields) =>
            await (await client.PostFormAsync("/Fleet", $"/Fleet/{action}", fields)).Content.ReadAsStringAsync();
        // A window the seeded bookings are not expected to touch, so only the vehicle's status
        // decides whether it is listed.
        Task<string> Available() => client.GetStringAsync("/Fleet/Available?from=2001-01-01T00:00:00&to=2001-01-02T00:00:00");

        var page = await Post("CreateCategory", new() { ["NameEn"] = $"Cat {tag}", ["NameAr"] = "فئة", ["DailyRate"] = "150",
            ["WeeklyRate"] = "900", ["MonthlyRate"] = "3200", ["SeatingCapacity"] = "5" });
        // The new category's id is read from the vehicle form's category dropdown on the returned
        // page.
        var categoryId = Regex.Match(page, $"<option value=\"(\\d+)\">Cat {tag}</option>").Groups[1].Value;
        // Color and DailyRateOverride are sent empty, so the optional fields must accept blanks.
        Task<string> AddVehicle(string plate) => Post("CreateVehicle", new() { ["PlateNumber"] = plate, ["RegistrationNumber"] = $"R{tag}",
            ["RegistrationExpiry"] = "2030-01-31", ["Make"] = "Toyota", ["Model"] = "Camry", ["Year"] = "2025", ["Color"] = "",
            ["VehicleCategoryId"] = categoryId, ["DailyRateOverride"] = "", ["OdometerKm"] = "10", ["IsChauffeurFleet"] = "false" });
        Assert.Contains("Vehicle added.", await AddVehicle($"V{tag}"));
        // The second plate differs only by a leading space and lower case, yet it is refused. The
        // message shows the stored form of the plate.
        Assert.Contains($"Plate V{tag} already exists.", await AddVehicle($" v{tag.ToLowerInvariant()}"));
        Assert.Contains($"V{tag}", await Available());
        page = await Post("CreateDriver", new() { ["EmployeeCode"] = $"E{tag}", ["NameEn"] = $"Driver {tag}", ["NameAr"] = "سائق",
            ["Mobile"] = "+966512345671", ["Email"] = "", ["Nationality"] = "SA", ["LicenseNumber"] = $"L{tag}",
            ["LicenseType"] = "Private", ["LicenseExpiry"] = "2030-01-31", ["Languages"] = "" });
        Assert.Contains("Driver added.", page);

        // The page returned from adding the driver lists both the vehicle and the driver. RowId
        // takes the first hidden id that follows each code. The response to the vehicle change is
        // discarded, and the driver change's page is used for both checks.
        await Post("VehicleStatus", new() { ["id"] = RowId(page, $"V{tag}"), ["status"] = "Sold" });
        page = await Post("DriverStatus", new() { ["id"] = RowId(page, $"E{tag}"), ["status"] = "OnLeave" });
        Assert.Contains("Driver status updated.", page);
        Assert.Equal("Sold", RowStatus(page, $"V{tag}"));
        // Once sold, the vehicle drops out of availability even in the empty window.
        Assert.DoesNotContain($"V{tag}", await Available());
        Assert.Equal("OnLeave", RowStatus(page, $"E{tag}"));
    }

    [Fact]
    public async Task Availability_leaves_out_a_vehicle_booked_in_the_window()
    {
        // Picks the lowest-id active assignment whose vehicle is neither in maintenance nor out of
        // service. That way the vehicle's absence below can only come from the booking.
        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();
        var booked = await db.ServiceAssignments.Where(a => a.IsActive && a.VehicleId != null && db.Vehicles.Any(v =>
                v.Id == a.VehicleId && v.Status != VehicleStatus.Maintenance && v.Status != VehicleStatus.OutOfService))
            .OrderBy(a => a.Id).FirstAsync();

        using var client = await app.SignInAsync();
        // The "s" format gives sortable ISO date-times, such as 2001-01-01T00:00:00. The helper
        // returns the ids in the JSON "vehicles" array.
        async Task<List<int>> Vehicles(DateTime from, DateTime to) =>
            (await client.GetFromJsonAsync<JsonElement>($"/Fleet/Available?from={from:s}&to={to:s}"))
                .GetProperty("vehicles").EnumerateArray().Select(v => v.GetProperty("id").GetInt32()).ToList();

        // The window is shrunk by an hour at each end, so it lies inside the booking and must
        // overlap it.
        Assert.DoesNotContain(booked.VehicleId!.Value, await Vehicles(booked.StartAt.AddHours(1), booked.EndAt.AddHours(-1)));
        // The same vehicle is listed in a window without bookings, which shows that its absence
        // above comes from the booking.
        Assert.Contains(booked.VehicleId!.Value, await Vehicles(new DateTime(2001, 1, 1), new DateTime(2001, 1, 2)));
    }

    /// <summary>
    /// The lazy [\s\S]*? stops at the first hidden id input after the code, which is the one in
    /// that row's form.
    /// </summary>
    private static string RowId(string page, string code) =>
        Regex.Match(page, $"{code}[\\s\\S]*?name=\"id\" value=\"(\\d+)\"").Groups[1].Value;

    /// <summary>
    /// Returns the first selected option after the code, which is that row's status dropdown.
    /// </summary>
    private static string RowStatus(string page, string code) =>
        Regex.Match(page, $"{code}[\\s\\S]*?selected=\"selected\">(\\w+)</option>").Groups[1].Value;

    [GeneratedRegex("<div class=\"label\">Bookings</div><div class=\"value\">(\\d+)</div>")]
    private static partial Regex Bookings();

    /// <summary>
    /// Group 1 is a division card's booking count and group 2 is its confirmed count.
    /// </summary>
    [GeneratedRegex("(\\d+) bookings · (\\d+) confirmed")]
    private static partial Regex DivisionCounts();

    [GeneratedRegex("</a></td><td>([^<]+)</td>")]
    private static partial Regex DivisionCell();
}
