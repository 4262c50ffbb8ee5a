// Stand-in for nopCommerce's Nop.Services.Messages.INotificationService / NotificationService (notifications kept in TempData).
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Newtonsoft.Json;

namespace Nop.Services.Messages;

/// <summary>
/// Notification type
/// </summary>
public enum NotifyType
{
    Success,
    Error,
    Warning
}

/// <summary>
/// A notification for the next page
/// </summary>
public partial class NotifyData
{
    public NotifyType Type { get; set; }
    public string Message { get; set; }
    public bool Encode { get; set; }
}

/// <summary>
/// Notification service
/// </summary>
public partial interface INotificationService
{
    void SuccessNotification(string message, bool encode = true);
    void WarningNotification(string message, bool encode = true);
    void ErrorNotification(string message, bool encode = true);
}

/// <summary>
/// Adds notifications as JSON under TempData["nop.notifications"] for the layout to show
/// </summary>
public partial class NotificationService : INotificationService
{
    /// <summary>
    /// nopCommerce keeps the list under "NotificationList", so pages that read that key will not
    /// see notifications stored here.
    /// </summary>
    public const string TempDataKey = "nop.notifications";

    protected readonly IHttpContextAccessor _httpContextAccessor;
    protected readonly ITempDataDictionaryFactory _tempDataDictionaryFactory;

    public NotificationService(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataDictionaryFactory)
    {
        _httpContextAccessor = httpContextAccessor;
        _tempDataDictionaryFactory = tempDataDictionaryFactory;
    }

    protected virtual void PrepareTempData(NotifyType type, string message, bool encode)
    {
        var tempData = _tempDataDictionaryFactory.GetTempData(_httpContextAccessor.HttpContext);
        var messages = tempData.TryGetValue(TempDataKey, out var saved) && saved is string json
            ? JsonConvert.DeserializeObject<List<NotifyData>>(json) : new List<NotifyData>();
        messages.Add(new NotifyData { Type = type, Message = message, Encode = encode });
        tempData[TempDataKey] = JsonConvert.SerializeObject(messages);
    }

    public virtual void SuccessNotification(string message, bool encode = true) => PrepareTempData(NotifyType.Success, message, encode);

    public virtual void WarningNotification(string message, bool encode = true) => PrepareTempData(NotifyType.Warning, message, encode);

    public virtual void ErrorNotification(string message, bool encode = true) => PrepareTempData(NotifyType.Error, message, encode);
}
