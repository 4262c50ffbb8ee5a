namespace MelveVo.Plugin.Marketplace.Amazon.Logger;

/// <summary>
/// Writes the debug log of the plugin to one plain-text file
/// </summary>
public class ZENDATRALogger
{
    #region Fields

    protected static readonly SemaphoreSlim _fileLock = new(1, 1);
    protected readonly bool _enabled;
    protected readonly string _filePath = Path.Combine(AppContext.BaseDirectory, "App_Data", "ZENDATRA.Amazon.log");

    #endregion

    #region Ctor

    public ZENDATRALogger(bool enabled)
    {
        _enabled = enabled;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Appends a timestamped line to the log file
    /// </summary>
    public async Task LogMessageAsync(string message)
    {
        if (!_enabled)
            return;

        await _fileLock.WaitAsync();
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            await File.AppendAllTextAsync(_filePath, $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
        }
        finally
        {
            _fileLock.Release();
        }
    }

    /// <summary>
    /// Empties the log file; returns the error or null
    /// </summary>
    public async Task<string> ClearLogFileAsync()
    {
        await _fileLock.WaitAsync();
        try
        {
            if (File.Exists(_filePath))
                await File.WriteAllTextAsync(_filePath, string.Empty);

            return null;
        }
        catch (Exception exception)
        {
            return exception.Message;
        }
        finally
        {
            _fileLock.Release();
        }
    }

    /// <summary>
    /// Reads the log file; bytes are null when the file does not exist or cannot be read
    /// </summary>
    public async Task<(byte[] bytes, string error)> ReadAllBytesAsync()
    {
        await _fileLock.WaitAsync();
        try
        {
            return File.Exists(_filePath) ? (await File.ReadAllBytesAsync(_filePath), null) : (null, null);
        }
        catch (Exception exception)
        {
            return (null, exception.Message);
        }
        finally
        {
            _fileLock.Release();
        }
    }

    /// <summary>
    /// Gets the name of the log file
    /// </summary>
    public string GetFileName() => Path.GetFileName(_filePath);

    #endregion
}
