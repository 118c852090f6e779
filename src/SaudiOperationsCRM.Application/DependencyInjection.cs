/*
 * Registers the Application part in the composition root: every feature service and query behind
 * its interface, the dispatcher with each command handler, the four pipeline behaviours in their
 * run order, the FluentValidation validators and the billing builder and options.
 */
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using SaudiOperationsCRM.Application.Behaviors;
using SaudiOperationsCRM.Application.Features.Billing;
using SaudiOperationsCRM.Application.Messaging;
using SaudiOperationsCRM.Domain.Interfaces;
using SaudiOperationsCRM.Domain.Services;

namespace SaudiOperationsCRM.Application;

public static class DependencyInjection
{
    /// <summary>
    /// Services pair with the interface named after them (CustomerService with ICustomerService),
    /// handlers with each closed ICommandHandler they implement. Behaviours run in registration
    /// order, the first outermost: logging, authorization, validation, then the transaction.
    /// </summary>
    public static IServiceCollection AddApplication(this IServiceCollection services)
    {
        var assembly = typeof(DependencyInjection).Assembly;
        foreach (var type in assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false }))
        {
            foreach (var contract in type.GetInterfaces())
            {
                var isHandler = contract.IsGenericType && contract.GetGenericTypeDefinition() == typeof(ICommandHandler<,>);
                if (isHandler || (contract.Assembly == assembly && contract.Name == "I" + type.Name))
                    services.AddScoped(contract, type);
            }
        }

        services.AddScoped<IDispatcher, Dispatcher>();
        services.AddScoped(typeof(IPipelineBehavior<,>), typeof(LoggingBehavior<,>));
        services.AddScoped(typeof(IPipelineBehavior<,>), typeof(AuthorizationBehavior<,>));
        services.AddScoped(typeof(IPipelineBehavior<,>), typeof(ValidationBehavior<,>));
        services.AddScoped(typeof(IPipelineBehavior<,>), typeof(TransactionBehavior<,>));
        services.AddValidatorsFromAssembly(assembly, ServiceLifetime.Scoped);

        services.AddScoped<ConsolidatedInvoiceBuilder>();
        services.AddSingleton(new BillingOptions());
        services.AddSingleton<ITaxCalculator, TaxCalculator>();
        return services;
    }
}
