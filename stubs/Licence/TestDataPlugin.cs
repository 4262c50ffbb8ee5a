// Stand-in for the maker's licence component that the plugin calls (TestDataPlugin, LicenseStatus).
// The real component asks the maker's licence server; this stand-in has no server and always refuses:
// the licence reads as expired, with a message, and a trial cannot be renewed.

/// <summary>
/// State of the plugin's licence
/// </summary>
public enum LicenseStatus
{
    Unknown = 0,
    Valid = 1,
    Trial = 2,
    TrialExpired = 3,
    Expired = 4
}

/// <summary>
/// Licence checks of the plugin (stand-in: always refuses)
/// </summary>
public class TestDataPlugin
{
    public const string RefusalMessage = "The licence of this plugin has expired. No licence server is reachable to renew it.";

    private readonly List<string> _errors = new();

    public Task<LicenseStatus> GetLicenseStatusAsync() => Task.FromResult(LicenseStatus.Expired);

    public Task<string> GetMessageAboutLicenceAsync() => Task.FromResult(RefusalMessage);

    public Task RefreshRegisterAsync()
    {
        _errors.Clear();
        return Task.CompletedTask;
    }

    public Task<string> GetStoreUrlAsync() => Task.FromResult(string.Empty);

    public string GetTrialPeriodEnd() => string.Empty;

    public Task<bool> RenewTrialPeriodAsync()
    {
        _errors.Clear();
        _errors.Add("The trial period cannot be renewed: no licence server is reachable.");
        return Task.FromResult(false);
    }

    public string GetDebug() => "Licence stand-in: refused (" + LicenseStatus.Expired + ")";

    public bool HasErrors() => _errors.Count > 0;

    public IList<string> GetErrors() => _errors;
}
