// Stand-in for nopCommerce's Nop.Core.Events.IEventPublisher / EventPublisher.
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Events;

namespace Nop.Core.Events;

/// <summary>
/// Event publisher
/// </summary>
public partial interface IEventPublisher
{
    Task PublishAsync<TEvent>(TEvent @event);
}

/// <summary>
/// Calls every IConsumer&lt;TEvent&gt; registered in DI, in order
/// </summary>
public partial class EventPublisher : IEventPublisher
{
    protected readonly IServiceProvider _serviceProvider;

    public EventPublisher(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public virtual async Task PublishAsync<TEvent>(TEvent @event)
    {
        foreach (var consumer in _serviceProvider.GetServices<IConsumer<TEvent>>())
            await consumer.HandleEventAsync(@event);
    }
}
