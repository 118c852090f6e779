/*
 * Describes one signing certificate for the overview's certificate list; its serial number and
 * validity dates are nullable and so may be absent.
 */
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Zatca;

public sealed record ZatcaCertificateDto(
    int Id,
    string Name,
    ZatcaEnvironment Environment,
    string CertificateType,
    string? SerialNumber,
    DateTime? ValidFrom,
    DateTime? ValidTo,
    CertificateStatus Status,
    bool IsActive);
