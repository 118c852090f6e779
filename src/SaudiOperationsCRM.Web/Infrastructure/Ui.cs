/*
 * Display helpers for the views, the controllers' messages and the compiled invoice partial:
 * interface words in English or Arabic, money, dates and division names. Figures and dates are
 * always formatted with the invariant culture, so Arabic pages keep Latin digits and the Gregorian
 * calendar.
 */
using System.Globalization;
using SaudiOperationsCRM.Domain.Enums;
using SaudiOperationsCRM.Infrastructure.Services;

namespace SaudiOperationsCRM.Web.Infrastructure;

/// <summary>
/// T matches keys with the dictionary's default comparer, which is case-sensitive, so "Bookings"
/// and "bookings" need separate entries. A word with no entry, or any word under a non-Arabic
/// culture, comes back as the English text unchanged, so a missing translation shows English
/// instead of failing. Division passes its English name through T, and a code outside its switch
/// shows the enum name. Controller returns the enum name as is, so each division's bookings
/// controller must carry that name, as ChauffeurController does for DivisionCode.Chauffeur.
/// </summary>
public static class Ui
{
    /// <summary>
    /// Every formatter below passes this as its format provider, so the request's culture never
    /// changes the separators, digits or calendar. With it, 1234.5m prints as "1,234.50", and the
    /// "/" in a date pattern is written as a plain slash.
    /// </summary>
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>Arabic text of the interface words, keyed by the English text the views use.</summary>
    private static readonly Dictionary<string, string> Arabic = new()
    {
        ["Access denied"] = "تم رفض الوصول", ["Account manager"] = "مدير الحساب", ["Activate"] = "تفعيل",
        ["Activity"] = "النشاط", ["Add"] = "إضافة", ["Addresses"] = "العناوين", ["All"] = "الكل",
        ["Allocated"] = "المخصص", ["Amount"] = "المبلغ",
        ["An unexpected error occurred. The error has been logged."] = "حدث خطأ غير متوقع، وتم تسجيله.",
        ["Approve"] = "اعتماد", ["Assign"] = "تعيين", ["Assign later"] = "تعيين لاحقاً",
        ["Auto Rental"] = "تأجير السيارات", ["Balance"] = "الرصيد",
        ["Billable transaction created."] = "أُنشئت معاملة قابلة للفوترة.", ["billed"] = "مفوتر",
        ["Billing"] = "الفوترة", ["Booking"] = "الحجز", ["Bookings"] = "الحجوزات", ["bookings"] = "حجوزات",
        ["Business volume"] = "حجم الأعمال", ["By"] = "بواسطة", ["Cancel"] = "إلغاء",
        ["Cancel booking"] = "إلغاء الحجز", ["Cancel this booking?"] = "هل تريد إلغاء هذا الحجز؟",
        ["Category"] = "الفئة", ["Charges"] = "الرسوم", ["Chauffeur"] = "السائق الخاص",
        ["Chauffeur Services"] = "خدمات السائقين", ["Code"] = "الرمز", ["Complete"] = "إكمال",
        ["Confirm"] = "تأكيد", ["Confirm now"] = "التأكيد الآن", ["confirmed"] = "مؤكد",
        ["Contacts"] = "جهات الاتصال", ["Contracts"] = "العقود", ["Create"] = "إنشاء", ["Credit"] = "دائن",
        ["Credit note"] = "إشعار دائن", ["Customer"] = "العميل", ["Customer reference"] = "مرجع العميل",
        ["Customers"] = "العملاء", ["Daily"] = "يومي", ["Dashboard"] = "لوحة المعلومات", ["Date"] = "التاريخ",
        ["Debit"] = "مدين", ["Debit note"] = "إشعار مدين", ["Default"] = "افتراضي", ["Description"] = "الوصف",
        ["Discount"] = "الخصم", ["Division"] = "القسم", ["Documents"] = "المستندات", ["Download PDF"] = "تنزيل PDF",
        ["Driver"] = "السائق", ["Drivers"] = "السائقون", ["Drop-off location"] = "موقع التوصيل",
        ["Due"] = "الاستحقاق", ["Email"] = "البريد الإلكتروني", ["Error"] = "خطأ",
        ["Fare / passenger"] = "الأجرة للراكب", ["Fare tax"] = "ضريبة الأجرة", ["Filter"] = "تصفية",
        ["Fleet"] = "الأسطول", ["Flight segments"] = "مقاطع الرحلة", ["Generate"] = "توليد",
        ["Generate invoice"] = "توليد فاتورة", ["Guests"] = "الضيوف", ["Hotel Chauffeur"] = "سائقي الفنادق",
        ["Hotel chauffeur"] = "سائقي الفنادق", ["Hotels"] = "الفنادق", ["Hours"] = "الساعات",
        ["Invoice"] = "الفاتورة", ["Invoices"] = "الفواتير", ["Issue"] = "إصدار", ["Issue tickets"] = "إصدار التذاكر",
        ["Languages"] = "اللغات", ["Licence"] = "الرخصة", ["Logout"] = "تسجيل الخروج", ["Method"] = "الطريقة",
        ["Mobile"] = "الجوال", ["Month"] = "الشهر", ["Monthly"] = "شهري",
        ["Monthly revenue (net)"] = "الإيرادات الشهرية (صافي)", ["Negotiated rate"] = "السعر المتفق عليه",
        ["Net"] = "الصافي", ["New"] = "جديد", ["New chauffeur booking"] = "حجز سائق جديد",
        ["New customer"] = "عميل جديد", ["New rental booking"] = "حجز تأجير جديد",
        ["New travel booking"] = "حجز سفر جديد", ["No records found."] = "لا توجد سجلات.", ["Notes"] = "ملاحظات",
        ["Operations"] = "العمليات", ["Outstanding"] = "المستحق", ["Passenger mobile"] = "جوال الراكب",
        ["Passenger name"] = "اسم الراكب", ["Passengers"] = "الركاب", ["Password"] = "كلمة المرور",
        ["Payments"] = "المدفوعات", ["Pickup"] = "الاستلام", ["Pickup location"] = "موقع الاستلام",
        ["Plate"] = "اللوحة", ["Post"] = "ترحيل", ["Preview"] = "معاينة", ["Profile"] = "الملف", ["Qty"] = "الكمية",
        ["Rate"] = "السعر", ["Rate type"] = "نوع السعر", ["Reason"] = "السبب", ["Reassign"] = "إعادة التعيين",
        ["Receipt"] = "الإيصال", ["Receivables"] = "الذمم المدينة", ["Recent transactions"] = "أحدث المعاملات",
        ["Record payment"] = "تسجيل دفعة", ["records"] = "سجلات", ["Reference"] = "المرجع",
        ["Registration"] = "التسجيل", ["Reject"] = "رفض", ["Remember me"] = "تذكرني", ["Reports"] = "التقارير",
        ["Request refund"] = "طلب استرداد", ["Reset"] = "إعادة تعيين", ["Return"] = "الإرجاع",
        ["Return location"] = "موقع الإرجاع", ["Revenue (net)"] = "الإيرادات (صافي)",
        ["Saudi Operations CRM"] = "نظام العمليات السعودي", ["Save"] = "حفظ", ["Scheduled"] = "مجدول",
        ["Seats"] = "المقاعد", ["Service basis"] = "أساس الخدمة", ["Service date"] = "تاريخ الخدمة",
        ["Service fee / passenger"] = "رسوم الخدمة للراكب", ["Service transactions"] = "معاملات الخدمة",
        ["Set limit"] = "تحديد الحد", ["Settings"] = "الإعدادات", ["Show"] = "عرض", ["Sign in"] = "تسجيل الدخول",
        ["Start"] = "بدء", ["Statement of account"] = "كشف الحساب", ["Status"] = "الحالة",
        ["Status history"] = "سجل الحالات", ["Submit for approval"] = "إرسال للاعتماد", ["Summary"] = "الملخص",
        ["Suspend"] = "تعليق", ["Taxable"] = "الخاضع للضريبة", ["Terms"] = "الشروط", ["Time"] = "الوقت",
        ["Total"] = "الإجمالي", ["Transaction"] = "المعاملة", ["Transactions"] = "المعاملات",
        ["Transfers"] = "التنقلات", ["Travel"] = "السفر", ["Travel Agency"] = "وكالة السفر",
        ["Trip type"] = "نوع الرحلة", ["Type"] = "النوع", ["Unit price"] = "سعر الوحدة",
        ["Upcoming bookings"] = "الحجوزات القادمة", ["Upload"] = "رفع", ["Users"] = "المستخدمون",
        ["Users & Permissions"] = "المستخدمون والصلاحيات", ["VAT"] = "ضريبة القيمة المضافة", ["Vehicle"] = "المركبة",
        ["Vehicle categories"] = "فئات المركبات", ["Vehicles"] = "المركبات", ["Weekly"] = "أسبوعي",
        ["You do not have permission to open this page."] = "ليس لديك صلاحية لفتح هذه الصفحة.", ["ZATCA"] = "زاتكا"
    };

    /// <summary>True when the current UI culture is Arabic (the page is laid out right-to-left).</summary>
    public static bool IsRtl => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ar";

    /// <summary>The interface word in Arabic under an Arabic culture, else the English key itself.</summary>
    public static string T(string text) => IsRtl && Arabic.TryGetValue(text, out var ar) ? ar : text;

    /// <summary>
    /// string.Create with a provider formats the interpolated hole with Invariant too; a plain
    /// interpolated string would use the current culture instead. For 1234.5m the result is "SAR
    /// 1,234.50", and for -5m it is "SAR -5.00", with the sign after the prefix.
    /// </summary>
    public static string Sar(decimal v) => string.Create(Invariant, $"SAR {v:N2}");

    /// <summary>
    /// This gives the same N2 figure without the prefix: always two decimals, with thousands
    /// grouped by commas. For example, 1234.5m gives "1,234.50" and 0m gives "0.00".
    /// </summary>
    public static string Money(decimal v) => v.ToString("N2", Invariant);

    /// <summary>
    /// Day, month and four-digit year, each padded with leading zeros, so day 7 of month 3 prints
    /// as "07/03/" and then the year. The invariant calendar keeps the year Gregorian on Arabic
    /// pages.
    /// </summary>
    public static string Date(DateOnly d) => d.ToString("dd/MM/yyyy", Invariant);

    /// <summary>
    /// Null shows an em dash, so a view can print an optional date directly. Iso(DateOnly?) returns
    /// an empty string instead, because its value goes into a date input, where an empty value
    /// leaves the field blank.
    /// </summary>
    public static string Date(DateOnly? d) => d is { } v ? Date(v) : "—";

    /// <summary>A wall-clock time as stored (booking times are already Riyadh time).</summary>
    public static string Dt(DateTime d) => d.ToString("dd/MM/yyyy HH:mm", Invariant);

    /// <summary>A UTC instant shown in Riyadh time.</summary>
    public static string Riyadh(DateTime utc) =>
        Dt(TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), SystemClock.Riyadh));

    /// <summary>
    /// Null gives the same dash as Date. A value goes through Riyadh(DateTime), which relabels it
    /// as UTC with SpecifyKind before converting. A stored value of any Kind is therefore read as a
    /// UTC clock reading and shifted once by the SystemClock.Riyadh zone.
    /// </summary>
    public static string Riyadh(DateTime? utc) => utc is { } v ? Riyadh(v) : "—";

    /// <summary>Value for an input of type date.</summary>
    public static string Iso(DateOnly d) => d.ToString("yyyy-MM-dd", Invariant);

    /// <summary>
    /// Null gives an empty value attribute rather than the display dash. A present value uses
    /// yyyy-MM-dd with Invariant, the form a date input needs whatever the page language.
    /// </summary>
    public static string Iso(DateOnly? d) => d is { } v ? Iso(v) : "";

    /// <summary>Value for an input of type datetime-local.</summary>
    public static string Iso(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm", Invariant);

    /// <summary>The division's display name (the seeded names), in the current language.</summary>
    public static string Division(DivisionCode code) => T(code switch
    {
        DivisionCode.AutoRental => "Auto Rental",
        DivisionCode.Chauffeur => "Chauffeur Services",
        DivisionCode.Travel => "Travel Agency",
        DivisionCode.HotelChauffeur => "Hotel Chauffeur",
        _ => code.ToString()
    });

    /// <summary>The controller that serves the division's bookings.</summary>
    public static string Controller(DivisionCode code) => code.ToString();
}
