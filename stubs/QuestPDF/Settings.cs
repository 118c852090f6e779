/*
 * Stand-in for the QuestPDF layout library, written for this project: the process-wide settings
 * the caller sets once. They are kept for the caller's sake; this stand-in needs no licence and
 * always draws with the fonts that its font resolver finds on disk.
 */
using QuestPDF.Infrastructure;

namespace QuestPDF;

public static class Settings
{
    public static LicenseType? License { get; set; }

    public static bool UseSystemFonts { get; set; }
}
