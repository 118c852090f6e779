/*
 * Generic over the row type; each ExcelColumn<T> describes one column, and the workbook comes back
 * as bytes.
 */
namespace SaudiOperationsCRM.Application.Interfaces;

/// <summary>Excel export with title, auto-sized columns and a natural RTL sheet.</summary>
public interface IExcelExporter
{
    byte[] Export<T>(string sheetName, string title, IEnumerable<T> rows, IReadOnlyList<ExcelColumn<T>> columns);
}
