namespace SaudiOperationsCRM.Application.Interfaces;

/// <summary>Structured party details.</summary>
public sealed record ZatcaParty(string? NameEn, string? NameAr, string? VatNumber, string? CrNumber,
    string? BuildingNumber, string? Street, string? District, string? City, string? PostalCode,
    string? CountryCode, string? AdditionalNumber);
