/*
 * Fleet contract for vehicle categories, vehicles and drivers. Vehicle and driver lists are paged
 * and can be filtered by a nullable status, and vehicles also by category. Create calls return the
 * new id, and status setters take the id and the new enum value.
 */
using SaudiOperationsCRM.Application.Common;
using SaudiOperationsCRM.Application.Features.Customers;
using SaudiOperationsCRM.Domain.Enums;

namespace SaudiOperationsCRM.Application.Features.Fleet;

public interface IFleetService
{
    // Vehicle categories
    Task<IReadOnlyList<VehicleCategoryDto>> CategoriesAsync(CancellationToken ct = default);
    Task<int> CreateCategoryAsync(VehicleCategoryRequest r, CancellationToken ct = default);

    // Vehicles
    Task<PagedResult<VehicleDto>> VehiclesAsync(VehicleStatus? status, int? categoryId, PageRequest page, CancellationToken ct = default);
    Task<int> CreateVehicleAsync(VehicleRequest r, CancellationToken ct = default);
    Task SetVehicleStatusAsync(int id, VehicleStatus status, CancellationToken ct = default);
    /// <summary>
    /// Availability is asked for a from–to window. chauffeurFleet is nullable, so the query can run
    /// with or without the fleet flag. Results come back as lookups, not full DTOs.
    /// </summary>
    Task<IReadOnlyList<LookupDto>> AvailableVehiclesAsync(DateTime from, DateTime to, bool? chauffeurFleet, CancellationToken ct = default);

    // Drivers
    Task<PagedResult<DriverDto>> DriversAsync(DriverStatus? status, PageRequest page, CancellationToken ct = default);
    Task<int> CreateDriverAsync(DriverRequest r, CancellationToken ct = default);
    Task SetDriverStatusAsync(int id, DriverStatus status, CancellationToken ct = default);
    /// <summary>
    /// The same window query for drivers, with no fleet flag.
    /// </summary>
    Task<IReadOnlyList<LookupDto>> AvailableDriversAsync(DateTime from, DateTime to, CancellationToken ct = default);
}
