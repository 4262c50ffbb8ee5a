// Stand-in for nopCommerce's Nop.Core.Events.IEventPublisher / EventPublisher.
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Events;
using Nop.Services.Plugins;

namespace Nop.Core.Events;

/// <summary>
/// Event publisher
/// </summary>
public partial interface IEventPublisher
{
    Task PublishAsync<TEvent>(TEvent @event);
}

/// <summary>
/// Calls every IConsumer&lt;TEvent&gt; registered in DI, in order, but those of plugins not installed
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
        //the consumers of a plugin that is not installed are not called
        var notInstalled = _serviceProvider.GetServices<PluginDescriptor>().Where(plugin => !plugin.Installed).Select(plugin => plugin.PluginType.Assembly).ToList();
        foreach (var consumer in _serviceProvider.GetServices<IConsumer<TEvent>>().Where(consumer => !notInstalled.Contains(consumer.GetType().Assembly)))
            await consumer.HandleEventAsync(@event);
    }
}
