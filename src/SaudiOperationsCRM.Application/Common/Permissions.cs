/*
 * Lists every permission code as a string constant grouped by business area, and collects them all
 * in All, which Roles uses to give Super Admin every grant.
 */
namespace SaudiOperationsCRM.Application.Common;

/// <summary>
/// Fine-grained permission codes, e.g. <c>AutoRental.Manage</c>.
/// </summary>
public static class Permissions
{
    public const string CustomersView = "Customers.View";
    public const string CustomersManage = "Customers.Manage";
    /// <summary>
    /// The field name and the code differ here; grants hold the string value, not the field name,
    /// and the same holds for AdjustmentsManage.
    /// </summary>
    public const string CreditLimitManage = "Customers.CreditLimit";

    public const string AutoRentalView = "AutoRental.View";
    public const string AutoRentalManage = "AutoRental.Manage";

    public const string ChauffeurView = "Chauffeur.View";
    public const string ChauffeurManage = "Chauffeur.Manage";

    public const string TravelView = "Travel.View";
    public const string TravelManage = "Travel.Manage";
    public const string TravelViewPassport = "Travel.ViewPassport";

    public const string HotelView = "Hotel.View";
    public const string HotelManage = "Hotel.Manage";

    public const string OperationsView = "Operations.View";

    public const string BillingView = "Billing.View";
    public const string BillingGenerate = "Billing.Generate";
    public const string BillingApprove = "Billing.Approve";
    public const string BillingIssue = "Billing.Issue";

    public const string PaymentsView = "Payments.View";
    public const string PaymentsRecord = "Payments.Record";
    public const string AdjustmentsManage = "Payments.Adjustments";

    public const string ReportsView = "Reports.View";

    public const string ZatcaView = "Zatca.View";
    public const string ZatcaManage = "Zatca.Manage";

    public const string UsersManage = "Users.Manage";
    public const string SettingsManage = "Settings.Manage";

    /// <summary>
    /// Built once by reflection over the public fields: every literal string field passes the
    /// filter. A new const added here therefore joins All, and through it the Super Admin grant,
    /// with no other edit.
    /// </summary>
    public static IReadOnlyList<string> All { get; } = typeof(Permissions)
        .GetFields()
        .Where(f => f.IsLiteral && f.FieldType == typeof(string))
        .Select(f => (string)f.GetRawConstantValue()!)
        .ToList();
}
