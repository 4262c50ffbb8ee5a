// Stand-in for the nopCommerce admin's own pages (the host's part only): home, product, category and order pages with
// the plugin's widget zones, shipments and cancelling, product delete, local plugins, schedule tasks, system warnings.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Shipping;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework;
using Nop.Web.Framework.Infrastructure;

namespace Nop.Web.Controllers;

/// <summary>
/// Unlike nopCommerce's admin controllers, which check the signed-in customer's permissions before
/// each action, no action here checks access.
/// </summary>
[Area(AreaNames.ADMIN)]
public class HostController(IServiceProvider services, IRepository<Product> productRepository, IRepository<Category> categoryRepository,
    IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository, IProductService productService,
    IShipmentService shipmentService, IOrderProcessingService orderProcessingService, IEventPublisher eventPublisher,
    IScheduleTaskService scheduleTaskService, PluginDescriptor pluginDescriptor) : Controller
{
    public IActionResult Index() => View();

    public IActionResult Products() => View(productRepository.Table.Where(p => !p.Deleted).OrderBy(p => p.Id).ToList());

    public async Task<IActionResult> Product(int id) =>
        await productRepository.GetByIdAsync(id) is { } product ? View(new WidgetPage(product.Name, product, AdminWidgetZones.ProductDetailsBlock, new ProductModel { Id = id })) : NotFound();

    [HttpPost]
    public async Task<IActionResult> DeleteProduct(int id)
    {
        await productService.DeleteProductAsync(await productRepository.GetByIdAsync(id));
        return RedirectToAction(nameof(Products));
    }

    public IActionResult Categories() => View(categoryRepository.Table.Where(c => !c.Deleted).OrderBy(c => c.Id).ToList());

    public async Task<IActionResult> Category(int id) =>
        await categoryRepository.GetByIdAsync(id) is { } category ? View(new WidgetPage(category.Name, category, AdminWidgetZones.CategoryDetailsBlock, new CategoryModel { Id = id })) : NotFound();

    public IActionResult Orders() => View(orderRepository.Table.OrderByDescending(o => o.Id).ToList());

    public async Task<IActionResult> Order(int id)
    {
        if (await orderRepository.GetByIdAsync(id) is not { } order)
            return NotFound();
        ViewBag.Items = orderItemRepository.Table.Where(i => i.OrderId == id).ToList();
        ViewBag.Shipments = await shipmentService.GetShipmentsByOrderIdAsync(id);
        return View(new WidgetPage($"Order #{order.CustomOrderNumber ?? order.Id.ToString()}", order, AdminWidgetZones.OrderDetailsBlock, new OrderModel { Id = id }));
    }

    [HttpPost]
    public async Task<IActionResult> AddShipment(int id, string trackingNumber)
    {
        var shipment = new Shipment { OrderId = id, TrackingNumber = trackingNumber, CreatedOnUtc = DateTime.UtcNow };
        await shipmentService.InsertShipmentAsync(shipment);
        // Ships every item of the order in its full quantity in one shipment, whereas the
        // nopCommerce admin lets the user pick items and quantities and leaves out items that need
        // no shipping.
        foreach (var item in orderItemRepository.Table.Where(i => i.OrderId == id).ToList())
            await shipmentService.InsertShipmentItemAsync(new ShipmentItem { ShipmentId = shipment.Id, OrderItemId = item.Id, Quantity = item.Quantity });
        if (!string.IsNullOrEmpty(trackingNumber))
            await eventPublisher.PublishAsync(new ShipmentTrackingNumberSetEvent(shipment));
        return RedirectToAction(nameof(Order), new { id });
    }

    [HttpPost]
    public async Task<IActionResult> ShipShipment(int id, int shipmentId)
    {
        var shipment = (await shipmentService.GetShipmentsByOrderIdAsync(id)).First(s => s.Id == shipmentId);
        await orderProcessingService.ShipAsync(shipment, false);
        return RedirectToAction(nameof(Order), new { id });
    }

    [HttpPost]
    public async Task<IActionResult> CancelOrder(int id)
    {
        await orderProcessingService.CancelOrderAsync(await orderRepository.GetByIdAsync(id), false);
        return RedirectToAction(nameof(Order), new { id });
    }

    public IActionResult Plugins() => View(pluginDescriptor);

    [HttpPost]
    public async Task<IActionResult> Install()
    {
        await PluginInstaller.InstallAsync(services);
        return RedirectToAction(nameof(Plugins));
    }

    [HttpPost]
    public async Task<IActionResult> Uninstall()
    {
        await PluginInstaller.UninstallAsync(services);
        return RedirectToAction(nameof(Plugins));
    }

    public async Task<IActionResult> Tasks() => View(await scheduleTaskService.GetAllTasksAsync());

    [HttpPost]
    public async Task<IActionResult> RunTask(int id)
    {
        var task = (await scheduleTaskService.GetAllTasksAsync()).First(t => t.Id == id);
        TempData["TaskResult"] = await TaskScheduler.RunAsync(services, task) is { } error ? $"{task.Name}: {error}" : $"{task.Name}: done";
        return RedirectToAction(nameof(Tasks));
    }

    public async Task<IActionResult> Warnings()
    {
        // Only consumers of the event add warnings here, whereas nopCommerce adds its own system
        // checks to the list before publishing the event.
        var warnings = new SystemWarningCreatedEvent();
        await eventPublisher.PublishAsync(warnings);
        return View(warnings.SystemWarnings);
    }

    public record WidgetPage(string Title, BaseEntity Entity, string Zone, object ZoneModel);
}
