/*
 * Supplies the current time: UtcNow reads the system clock, and TodayInRiyadh converts it to the
 * Saudi calendar date.
 */
using SaudiOperationsCRM.Domain.Interfaces;

namespace SaudiOperationsCRM.Infrastructure.Services;

public sealed class SystemClock : IClock
{
    public DateTime UtcNow => DateTime.UtcNow;

    /// <summary>Saudi Arabia's business timezone (UTC+3, no DST). Resolves the IANA id on Linux/macOS and the Windows id elsewhere.</summary>
    public static readonly TimeZoneInfo Riyadh = ResolveRiyadh();

    /// <summary>
    /// "Today" in Saudi Arabia. A Riyadh day runs 00:00–24:00 in Riyadh, i.e. 21:00 UTC the previous
    /// calendar day through 21:00 UTC — so between midnight and 03:00 KSA the server's UTC date is
    /// still yesterday.
    /// </summary>
    public DateOnly TodayInRiyadh => DateOnly.FromDateTime(TimeZoneInfo.ConvertTimeFromUtc(UtcNow, Riyadh));

    /// <summary>
    /// The IANA id is tried first and the Windows id only if the first is not found. If neither
    /// exists, the exception escapes the static initializer and the type becomes unusable.
    /// </summary>
    private static TimeZoneInfo ResolveRiyadh()
    {
        try { return TimeZoneInfo.FindSystemTimeZoneById("Asia/Riyadh"); }
        catch (TimeZoneNotFoundException) { return TimeZoneInfo.FindSystemTimeZoneById("Arab Standard Time"); }
    }
}
