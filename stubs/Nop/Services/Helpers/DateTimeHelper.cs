// Stand-in for nopCommerce's Nop.Services.Helpers.IDateTimeHelper / DateTimeHelper.
namespace Nop.Services.Helpers;

/// <summary>
/// Date and time helper
/// </summary>
public partial interface IDateTimeHelper
{
    Task<TimeZoneInfo> GetCurrentTimeZoneAsync();
    Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind);
    DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone);
}

/// <summary>
/// The one admin's time zone is the machine's
/// </summary>
public partial class DateTimeHelper : IDateTimeHelper
{
    /// <summary>
    /// nopCommerce gives the customer's chosen zone where allowed, else the store default; this
    /// always gives the machine's.
    /// </summary>
    public virtual Task<TimeZoneInfo> GetCurrentTimeZoneAsync() => Task.FromResult(TimeZoneInfo.Local);

    public virtual async Task<DateTime> ConvertToUserTimeAsync(DateTime dt, DateTimeKind sourceDateTimeKind)
    {
        dt = DateTime.SpecifyKind(dt, sourceDateTimeKind);
        return sourceDateTimeKind == DateTimeKind.Local ? dt : TimeZoneInfo.ConvertTime(dt, await GetCurrentTimeZoneAsync());
    }

    public virtual DateTime ConvertToUtcTime(DateTime dt, TimeZoneInfo sourceTimeZone) =>
        sourceTimeZone.IsInvalidTime(dt) ? dt : TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone);
}
