// Stand-in for nopCommerce's Nop.Services.Events.IConsumer<T>.

namespace Nop.Services.Events;

/// <summary>
/// Consumer of an event
/// </summary>
public partial interface IConsumer<T>
{
    Task HandleEventAsync(T eventMessage);
}
