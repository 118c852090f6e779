/*
 * Customer operations contract. It provides paged list and lookup reads, full detail and activity
 * history, and registration, which returns the new id. Later per-customer calls are keyed by that
 * same int id. Documents go in as a stream with a category and an optional expiry date, and come
 * back as a stream with their file name and content type.
 */
using SaudiOperationsCRM.Application.Common;

namespace SaudiOperationsCRM.Application.Features.Customers;

public interface ICustomerService
{
    Task<PagedResult<CustomerListItemDto>> ListAsync(CustomerFilter filter, CancellationToken ct = default);
    Task<IReadOnlyList<LookupDto>> LookupAsync(bool activeOnly, CancellationToken ct = default);
    Task<CustomerDetailDto> GetAsync(int id, CancellationToken ct = default);
    /// <summary>
    /// take defaults to 100 activity entries.
    /// </summary>
    Task<IReadOnlyList<ActivityDto>> GetActivityAsync(int id, int take = 100, CancellationToken ct = default);
    Task<int> RegisterAsync(RegisterCustomerRequest request, CancellationToken ct = default);
    Task UpdateAsync(int id, UpdateCustomerRequest request, CancellationToken ct = default);
    Task ConfigurePaymentTermsAsync(int id, PaymentTermsRequest request, CancellationToken ct = default);
    Task SetCreditLimitAsync(int id, CreditLimitRequest request, CancellationToken ct = default);
    Task AddContactAsync(int id, ContactRequest request, CancellationToken ct = default);
    Task AddAddressAsync(int id, AddressRequest request, CancellationToken ct = default);
    Task AddContractAsync(int id, ContractRequest request, CancellationToken ct = default);
    Task AddNoteAsync(int id, string text, CancellationToken ct = default);
    Task ActivateAsync(int id, CancellationToken ct = default);
    Task SuspendAsync(int id, string reason, CancellationToken ct = default);
    Task<int> UploadDocumentAsync(int id, string category, string fileName, string contentType, Stream content, DateOnly? expiry, CancellationToken ct = default);
    /// <summary>
    /// Both ids are needed, so a document is always addressed within its customer. The returned
    /// Stream is handed to the caller.
    /// </summary>
    Task<(Stream Stream, string FileName, string ContentType)> DownloadDocumentAsync(int customerId, int documentId, CancellationToken ct = default);
}
