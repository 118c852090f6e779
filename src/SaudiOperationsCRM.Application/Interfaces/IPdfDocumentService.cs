/*
 * Each method renders a document to a byte array. Table takes header names and rows of string
 * arrays that line up with those headers.
 */
using SaudiOperationsCRM.Application.Features.Billing;
using SaudiOperationsCRM.Application.Features.Payments;

namespace SaudiOperationsCRM.Application.Interfaces;

/// <summary>Renders Saudi PDF documents and generic data tables.</summary>
public interface IPdfDocumentService
{
    byte[] Invoice(InvoiceDetailDto invoice);
    byte[] Receipt(ReceiptDto receipt);
    byte[] Statement(StatementDto statement);
    byte[] Table(string title, string subtitle, IReadOnlyList<string> headers, IReadOnlyList<string[]> rows);
}
