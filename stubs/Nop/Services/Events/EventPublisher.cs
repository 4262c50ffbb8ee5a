// Stand-in for nopCommerce's Nop.Services.Events.IEventPublisher / EventPublisher and IConsumer<T>.
using Microsoft.Extensions.DependencyInjection;

namespace Nop.Services.Events;

/// <summary>
/// Consumer of an event
/// </summary>
public partial interface IConsumer<T>
{
    Task HandleEventAsync(T eventMessage);
}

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
