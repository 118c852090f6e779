/*
 * Carries a yes/no issuance decision with an explanatory message.
 */
namespace SaudiOperationsCRM.Application.Interfaces;

public sealed record ZatcaIssuanceDecision(bool CanIssue, string Message);
