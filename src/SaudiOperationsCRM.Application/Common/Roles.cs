/*
 * Names the built-in roles and maps each to its default permission codes. Super Admin takes the
 * whole list from Permissions.All, while every other role lists its codes by hand, so a new
 * permission reaches only Super Admin until it is added to another role's array. The role names
 * contain spaces and serve as the dictionary keys.
 */
namespace SaudiOperationsCRM.Application.Common;

/// <summary>
/// Users.Manage and Settings.Manage appear in no array below, so only Super Admin holds them by
/// default.
/// </summary>
public static class Roles
{
    /// <summary>
    /// Used as a key in DefaultPermissions, so renaming the string here keeps the role's grants
    /// attached.
    /// </summary>
    public const string SuperAdmin = "Super Admin";
    /// <summary>
    /// Operations Manager views and manages every booking area and customers, but may only view
    /// billing, with no payment, Zatca or credit-limit grants.
    /// </summary>
    public const string OperationsManager = "Operations Manager";
    /// <summary>
    /// Each area manager gets View and Manage for its own area plus Customers.View and
    /// Operations.View; Travel Manager alone also gets Travel.ViewPassport.
    /// </summary>
    public const string AutoRentalManager = "Auto Rental Manager";
    public const string ChauffeurManager = "Chauffeur Manager";
    public const string TravelManager = "Travel Manager";
    public const string HotelManager = "Hotel Manager";
    public const string FinanceManager = "Finance Manager";
    /// <summary>
    /// Accountant may generate bills and record payments but, unlike Finance Manager, cannot
    /// approve or issue them, manage adjustments, credit limits or Zatca.
    /// </summary>
    public const string Accountant = "Accountant";
    /// <summary>
    /// Customer Support can view every booking area, billing and payments, manages nothing and
    /// lacks Reports.View.
    /// </summary>
    public const string CustomerSupport = "Customer Support";
    /// <summary>
    /// Read Only User has the same view grants as Customer Support plus Reports.View.
    /// </summary>
    public const string ReadOnlyUser = "Read Only User";

    /// <summary>Default role → permission grants.</summary>
    public static IReadOnlyDictionary<string, string[]> DefaultPermissions { get; } =
        new Dictionary<string, string[]>
        {
            [SuperAdmin] = Permissions.All.ToArray(),
            [OperationsManager] =
            [
                Permissions.CustomersView, Permissions.CustomersManage,
                Permissions.AutoRentalView, Permissions.AutoRentalManage,
                Permissions.ChauffeurView, Permissions.ChauffeurManage,
                Permissions.TravelView, Permissions.TravelManage,
                Permissions.HotelView, Permissions.HotelManage,
                Permissions.OperationsView, Permissions.BillingView,
                Permissions.ReportsView,
            ],
            [AutoRentalManager] = [Permissions.CustomersView, Permissions.AutoRentalView, Permissions.AutoRentalManage,
                Permissions.OperationsView],
            [ChauffeurManager] = [Permissions.CustomersView, Permissions.ChauffeurView, Permissions.ChauffeurManage,
                Permissions.OperationsView],
            [TravelManager] = [Permissions.CustomersView, Permissions.TravelView, Permissions.TravelManage,
                Permissions.TravelViewPassport, Permissions.OperationsView],
            [HotelManager] = [Permissions.CustomersView, Permissions.HotelView, Permissions.HotelManage,
                Permissions.OperationsView],
            [FinanceManager] =
            [
                Permissions.CustomersView, Permissions.CreditLimitManage, Permissions.OperationsView,
                Permissions.BillingView, Permissions.BillingGenerate, Permissions.BillingApprove, Permissions.BillingIssue,
                Permissions.PaymentsView, Permissions.PaymentsRecord, Permissions.AdjustmentsManage,
                Permissions.ReportsView, Permissions.ZatcaView, Permissions.ZatcaManage,
            ],
            [Accountant] = [Permissions.CustomersView, Permissions.OperationsView, Permissions.BillingView,
                Permissions.BillingGenerate, Permissions.PaymentsView, Permissions.PaymentsRecord,
                Permissions.ReportsView, Permissions.ZatcaView],
            [CustomerSupport] = [Permissions.CustomersView, Permissions.AutoRentalView, Permissions.ChauffeurView,
                Permissions.TravelView, Permissions.HotelView, Permissions.OperationsView,
                Permissions.BillingView, Permissions.PaymentsView],
            [ReadOnlyUser] =
            [
                Permissions.CustomersView, Permissions.AutoRentalView, Permissions.ChauffeurView,
                Permissions.TravelView, Permissions.HotelView, Permissions.OperationsView,
                Permissions.BillingView, Permissions.PaymentsView, Permissions.ReportsView,
            ],
        };
}
