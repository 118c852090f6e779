/*
 * Declares an export column: header, per-row value selector, optional format.
 */
namespace SaudiOperationsCRM.Application.Interfaces;

public sealed record ExcelColumn<T>(string Header, Func<T, object?> Value, string? Format = null);
