/*
 * Enumerations of the customer side: category, lifecycle status, pricing mode, address kinds and
 * contract status.
 */
namespace SaudiOperationsCRM.Domain.Enums;

public enum CustomerCategory { Corporate, Industrial, Event, Hotel, Government }

/// <summary>Prospect on registration, Active once activated, Suspended on hold.</summary>
public enum CustomerStatus { Prospect, Active, Suspended }

/// <summary>How prices are read by the tax engine: VAT added on top, or included in the price.</summary>
public enum PricingMode { TaxExclusive, TaxInclusive }

public enum AddressType { Billing, Shipping, NationalAddress }

public enum ContractStatus { Active, Expired }
