/* Reads what a booking page offers (a select's options, the booking's id and number) and posts a
   page's form, giving back the page the app lands on, for the booking tests. */
using System.Text.RegularExpressions;

namespace SaudiOperationsCRM.Tests.Support;

public static partial class BookingPages
{
    /// <summary>The non-blank options (value, text) of the first select named <paramref name="name"/>.</summary>
    public static List<(string Value, string Text)> Options(string html, string name)
    {
        var select = Regex.Match(html, $"<select[^>]*name=\"{Regex.Escape(name)}\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
        return Option().Matches(select.Groups[1].Value).Where(m => m.Groups[1].Value != "")
            .Select(m => (m.Groups[1].Value, m.Groups[2].Value)).ToList();
    }

    /// <summary>Posts the form read from <paramref name="page"/> and returns the page landed on, with
    /// the id of the booking when that page is a Details page (else 0).</summary>
    public static async Task<(int Id, string Html)> SendAsync(this HttpClient client, string page, string action,
        Dictionary<string, string> fields)
    {
        using var response = await client.PostFormAsync(page, action, fields);
        var html = await response.Content.ReadAsStringAsync();
        var id = DetailsId().Match(response.RequestMessage!.RequestUri!.AbsolutePath);
        return (id.Success ? int.Parse(id.Groups[1].Value) : 0, html);
    }

    /// <summary>The booking number in a Details page's heading.</summary>
    public static string Number(string html) => Heading().Match(html).Groups[1].Value;

    public static Dictionary<string, string> Charge() => new()
    {
        ["ChargeType"] = "PARKING", ["Description"] = "Airport parking", ["Quantity"] = "2", ["UnitPrice"] = "25", ["DiscountAmount"] = "0",
    };

    [GeneratedRegex("<option value=\"([^\"]*)\"[^>]*>([^<]*)</option>")]
    private static partial Regex Option();

    [GeneratedRegex("/Details/(\\d+)$")]
    private static partial Regex DetailsId();

    [GeneratedRegex("<h1>(\\S+) ")]
    private static partial Regex Heading();
}
