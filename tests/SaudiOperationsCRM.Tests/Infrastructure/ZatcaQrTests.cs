/* The Phase 1 QR keeps its timestamp in Gregorian ISO form whatever culture the server runs in. */
using System.Globalization;
using SaudiOperationsCRM.Infrastructure.ZATCA;

namespace SaudiOperationsCRM.Tests.Infrastructure;

public sealed class ZatcaQrTests
{
    [Fact]
    public void Timestamp_is_gregorian_under_an_arabic_server_culture()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("ar-SA");   // Umm al-Qura calendar
        try
        {
            var qr = ZatcaQrEncoder.EncodePhase1("Seller", "300000000000003", new DateTime(2026, 12, 16, 8, 30, 0, DateTimeKind.Utc), 1150m, 150m);
            Assert.Equal("2026-12-16T08:30:00Z", ZatcaQrEncoder.Decode(qr)[3]);
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }
}
