/*
 * Records Amazon integration events in two places: a plugin file log when the debug setting is on,
 * and a database table of AmazonLog rows filtered by the configured log mode. LogAsync reloads the
 * settings on every call, writes the file line first and only then decides whether to insert a
 * row. Exceptions raised while doing so are caught and reported to the file logger rather than
 * passed to the caller. The remaining methods search, count and delete rows through the same
 * repository, and SearchAsync combines optional filters and returns the newest rows first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Logger;
using Nop.Core;
using Nop.Data;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

public class AmazonLogService
{
    #region Fields

    protected readonly ZENDATRALogger _zendatraLogger;
    protected readonly IRepository<AmazonLog> _logRepository;
    protected readonly ISettingService _settingService;

    #endregion

    #region Ctor

    public AmazonLogService(
        ZENDATRALogger zendatraLogger,
        IRepository<AmazonLog> logRepository,
        ISettingService settingService)
    {
        _zendatraLogger = zendatraLogger;
        _logRepository = logRepository;
        _settingService = settingService;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Null or empty text, or text within the limit, is returned unchanged. Longer text keeps its
    /// first maxLength characters and gains a newline and a bracketed marker with the original
    /// length, so the result is longer than maxLength. For example, 25000 characters with a limit
    /// of 20000 give those 20000 characters followed by a marker holding 25000.
    /// </summary>
    public static string Truncate(string text, int maxLength)
    {
        if (string.IsNullOrEmpty(text) || text.Length <= maxLength)
            return text;

        return $"{text[..maxLength]}{Environment.NewLine}[булшэѱ {text.Length}]";
    }

    #endregion

    #region Methods

    /// <summary>
    /// Writes the information to the plugin log files when the show-debug-info setting is switched on,
    /// and stores a log row when the configured log mode allows the given level.
    /// </summary>
    public virtual async Task LogAsync(AmazonAccount account, AmazonLogType logType,
        AmazonLogLevel logLevel, string message, string details = null, int orderId = 0,
        int productId = 0, string sku = null)
    {
        try
        {
            var settings = await _settingService.LoadSettingAsync<AmazonMarketplaceSettings>();

            // A null account is written as account=0, and details are cut at 20000 characters
            // here, separately from the limit used for the stored row.
            if (settings.showDebugInfo)
                await _zendatraLogger.LogMessageAsync($"[{logType}] [{logLevel}] account={account?.Id ?? 0} order={orderId} product={productId} sku={sku} {message}" +
                    $"{(string.IsNullOrEmpty(details) ? string.Empty : Environment.NewLine + Truncate(details, 20000))}");
            
            // Relies on the numeric order of AmazonLogLevel: under ErrorsOnly a Warning yields
            // false and returns early. Any other mode, including unrecognised values, stores every
            // level.
            var persist = settings.LogMode switch
            {
                IntegrationLogMode.WarningsAndErrors => logLevel >= AmazonLogLevel.Warning,
                IntegrationLogMode.ErrorsOnly => logLevel >= AmazonLogLevel.Error,
                _ => true
            };

            if (!persist)
                return;

            // Sku and Message are capped at 400 and 4000 characters, and a missing account stores
            // 0 for both AccountId and StoreId.
            await _logRepository.InsertAsync(new AmazonLog
            {
                AccountId = account?.Id ?? 0,
                StoreId = account?.StoreId ?? 0,
                LogType = logType,
                LogLevel = logLevel,
                OrderId = orderId,
                ProductId = productId,
                Sku = CommonHelper.EnsureMaximumLength(sku, 400),
                Message = CommonHelper.EnsureMaximumLength(message, 4000),
                Details = Truncate(details, AmazonDefaults.MaxLoggedBodyLength),
                CreatedOnUtc = DateTime.UtcNow
            });
        }
        catch (Exception exception)
        {
            // Only the exception message is kept, so the stack trace is lost.
            await _zendatraLogger.LogMessageAsync("Log error: " + exception.Message);
        }
    }

    /// <summary>
    /// Searches the integration log. 
    /// </summary>
    public virtual async Task<IPagedList<AmazonLog>> SearchAsync(DateTime? createdFromUtc = null,
        DateTime? createdToUtc = null, int? accountId = null, int? logTypeId = null,
        int? logLevelId = null, int? orderId = null, int? productId = null, string searchText = null,
        int pageIndex = 0, int pageSize = int.MaxValue)
    {
        // The filters are only composed here; the query runs once, in ToPagedListAsync.
        var query = _logRepository.Table;

        if (createdFromUtc.HasValue)
            query = query.Where(item => item.CreatedOnUtc >= createdFromUtc.Value);

        // Both date bounds are inclusive.
        if (createdToUtc.HasValue)
            query = query.Where(item => item.CreatedOnUtc <= createdToUtc.Value);

        if (accountId.HasValue)
            query = query.Where(item => item.AccountId == accountId.Value);

        if (logTypeId.HasValue)
            query = query.Where(item => item.LogTypeId == logTypeId.Value);

        if (logLevelId.HasValue)
            query = query.Where(item => item.LogLevelId == logLevelId.Value);

        if (orderId.HasValue)
            query = query.Where(item => item.OrderId == orderId.Value);

        if (productId.HasValue)
            query = query.Where(item => item.ProductId == productId.Value);

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            var text = searchText.Trim();
            // The trimmed text is matched as a substring of Sku or Message, but Details is never
            // searched.
            query = query.Where(item => item.Sku.Contains(text) || item.Message.Contains(text));
        }

        // Id breaks ties between rows with equal timestamps, so the order between pages stays
        // stable. The default pageSize returns all matches as a single page.
        return await query.OrderByDescending(item => item.CreatedOnUtc)
            .ThenByDescending(item => item.Id)
            .ToPagedListAsync(pageIndex, pageSize);
    }

    public virtual async Task<int> CountByOrderAsync(int orderId)
    {
        // Because LogAsync stores 0 when no order is given, passing 0 counts every row without an
        // order.
        return await _logRepository.Table.CountAsync(item => item.OrderId == orderId);
    }

    public virtual async Task<int> CountByProductAsync(int productId)
    {
        return await _logRepository.Table.CountAsync(item => item.ProductId == productId);
    }

    public virtual async Task<AmazonLog> GetByIdAsync(int id)
    {
        return await _logRepository.GetByIdAsync(id);
    }

    public virtual async Task DeleteAsync(AmazonLog logItem)
    {
        await _logRepository.DeleteAsync(logItem);
    }

    public virtual async Task DeleteAsync(int[] ids)
    {
        // The array becomes a membership test on Id, and an empty array deletes nothing.
        await _logRepository.DeleteAsync(item => ids.Contains(item.Id));
    }

    public virtual async Task<int> DeleteOlderThanAsync(DateTime createdBeforeUtc)
    {
        // The cutoff is exclusive, and the value returned is the repository's count of deleted
        // rows.
        return await _logRepository.DeleteAsync(item => item.CreatedOnUtc < createdBeforeUtc);
    }

    public virtual async Task ClearAsync()
    {
        // Removes every row for all accounts and stores, without any filter.
        await _logRepository.TruncateAsync();
    }

    #endregion
}
