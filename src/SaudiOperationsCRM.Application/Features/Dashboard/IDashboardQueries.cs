/*
 * One read call that turns a DashboardFilter into a single DashboardDto.
 */
namespace SaudiOperationsCRM.Application.Features.Dashboard;

/// <summary>
/// Read-only management dashboard. Never mutates state.
/// </summary>
public interface IDashboardQueries
{
    Task<DashboardDto> GetAsync(DashboardFilter filter, CancellationToken ct = default);
}
