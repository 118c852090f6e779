/*
 * Three-letter codes for each kind of billing document, customer and booking, one per constant.
 */
namespace SaudiOperationsCRM.Application.Common;

public static class DocumentTypes
{
    public const string Invoice = "INV";
    /// <summary>
    /// Drafts have their own code, separate from issued invoices.
    /// </summary>
    public const string InvoiceDraft = "DRF";
    public const string CreditNote = "CRN";
    public const string DebitNote = "DBN";
    public const string Receipt = "RCT";
    public const string Transaction = "TXN";
    public const string Customer = "CUS";
    public const string RentalBooking = "RNT";
    public const string ChauffeurBooking = "CHF";
    public const string TravelBooking = "TRV";
    public const string HotelBooking = "HTL";
    /// <summary>
    /// The rental agreement has a code separate from the rental booking it belongs to.
    /// </summary>
    public const string RentalAgreement = "RAG";
}
