/*
 * Drives the plugin's admin pages over HTTP against an in-memory shop host, the way a browser
 * would. SubmitAsync scrapes the first post form from a page. It keeps each field's current value,
 * overrides the fields a test names and posts the form with a chosen submit button, so tests run
 * through the real views, model binding and validators. PostAsync posts bare fields to the list
 * and AJAX endpoints and parses their JSON. Each test starts its own ShopHost, so settings,
 * accounts and logs never carry over between tests. It then checks both the HTML or JSON it gets
 * back and what is stored, read through services taken from the host.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Services;
using Nop.Services.Configuration;
using Xunit;

namespace MelveVo.Plugin.Marketplace.Amazon.Tests;

/// <summary>
/// The admin pages (configuration, accounts, action log) through the plugin's controllers and views in the host in memory
/// </summary>
public class AdminPagesTests
{
    #region Utilities

    /// <summary>
    /// Fills the page's first post form as a browser would, applies the changes and submits it with the button; returns the page shown
    /// </summary>
    static async Task<string> SubmitAsync(HttpClient client, string url, string button, params (string Name, string Value)[] changes)
    {
        // Only the first form whose opening tag starts with method="post" is used. Singleline lets
        // the lazy body match span lines, and it stops at the first closing tag, so later forms
        // are ignored. Group 1 keeps the other tag attributes for the action lookup below, and
        // group 2 holds the body.
        var form = Regex.Match(await client.GetStringAsync(url), "<form method=\"post\"([^>]*)>(.*?)</form>", RegexOptions.Singleline);
        // Fails early if the page has no submit button of that name, because posting a button the
        // view lacks would not test that view.
        Assert.Contains($"<button type=\"submit\" name=\"{button}\"", form.Value);
        var fields = new List<KeyValuePair<string, string>>();
        foreach (Match input in Regex.Matches(form.Groups[2].Value, "<input ([^>]*)>"))
        {
            // Collects each name="value" pair of the tag with HTML entities decoded, so a value
            // rendered as &amp; is posted as &.
            var attributes = Regex.Matches(input.Groups[1].Value, "([\\w-]+)=\"([^\"]*)\"").ToDictionary(a => a.Groups[1].Value, a => WebUtility.HtmlDecode(a.Groups[2].Value));
            // Matches what a browser sends: inputs without a name are skipped, checkboxes are sent
            // only when checked, and an input without a value sends an empty string.
            if (attributes.TryGetValue("name", out var name) && (attributes.GetValueOrDefault("type") != "checkbox" || attributes.ContainsKey("checked")))
                fields.Add(new(name, attributes.GetValueOrDefault("value", string.Empty)));
        }
        // Each select sends one value: the option rendered with selected="selected" before its
        // value, or else the first value in the select, as a browser defaults to.
        foreach (Match select in Regex.Matches(form.Groups[2].Value, "<select [^>]*name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            var option = Regex.Match(select.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
            fields.Add(new(select.Groups[1].Value, (option.Success ? option : Regex.Match(select.Groups[2].Value, "value=\"([^\"]*)\"")).Groups[1].Value));
        }
        // Textarea text is posted decoded. The optional line break right after the opening tag is
        // skipped because browsers drop that newline.
        foreach (Match area in Regex.Matches(form.Groups[2].Value, "<textarea [^>]*name=\"([^\"]+)\"[^>]*>\\r?\\n?(.*?)</textarea>", RegexOptions.Singleline))
            fields.Add(new(area.Groups[1].Value, WebUtility.HtmlDecode(area.Groups[2].Value)));

        // Each change first removes every field of that name, so the posted form never holds two
        // values for one key. A name the form lacks is simply added. A later change of the same
        // name wins, which lets callers spread _credentials and then override one entry.
        foreach (var (name, value) in changes)
        {
            fields.RemoveAll(field => field.Key == name);
            fields.Add(new(name, value));
        }
        // Only the pressed button is sent, with its own name as value, so the action can tell
        // save, save-continue and the run buttons apart.
        fields.Add(new(button, button));

        // Posts to the form's action when it has one, and otherwise back to the page URL, as a
        // browser does.
        var action = Regex.Match(form.Groups[1].Value, "action=\"([^\"]+)\"");
        var response = await client.PostAsync(action.Success ? action.Groups[1].Value : url, new FormUrlEncodedContent(fields));
        // An error status fails the test here, before any assertion runs against an error page.
        // The body is decoded so assertions can match plain text.
        response.EnsureSuccessStatusCode();
        return WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Posts the given fields as a urlencoded form and returns the parsed JSON root, for endpoints
    /// that answer with JSON instead of a page. Unlike SubmitAsync it does not remove duplicate
    /// names.
    /// </summary>
    static async Task<JsonElement> PostAsync(HttpClient client, string url, params (string Name, string Value)[] fields)
    {
        var response = await client.PostAsync(url, new FormUrlEncodedContent(fields.Select(field => new KeyValuePair<string, string>(field.Name, field.Value))));
        response.EnsureSuccessStatusCode();
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    /// <summary>
    /// Credential fields for one account, spread into form posts. Tests replace single entries by
    /// listing them after the spread.
    /// </summary>
    static readonly (string, string)[] _credentials =
    [
        ("MarketplaceId", "ATVPDKIKX0DER"), ("SellerId", "A1LOCALSELLER"), ("ClientId", "amzn1.application-oa2-client.local"),
        ("ClientSecret", "local-secret"), ("RefreshToken", "Atzr|local-refresh")
    ];

    #endregion

    /// <summary>
    /// Reads the Accounts, Action log and Configuration links from the admin menu, and the
    /// Configure link from the host's plugin list, instead of fixed URLs. Each linked page must
    /// render its own heading.
    /// </summary>
    [Fact]
    public async Task MenuAndPluginsPageOpenThePages()
    {
        await using var host = new ShopHost();
        var client = host.CreateClient();

        var menu = await client.GetStringAsync("/Admin");
        var configureLink = Regex.Match(await client.GetStringAsync("/Admin/Host/Plugins"), "href=\"([^\"]+)\">Configure<").Groups[1].Value;
        foreach (var (url, title) in new[]
        {
            (Regex.Match(menu, "href=\"([^\"]+)\">Accounts<").Groups[1].Value, "<h1>Accounts</h1>"),
            (Regex.Match(menu, "href=\"([^\"]+)\">Action log<").Groups[1].Value, "<h1>Action log</h1>"),
            (Regex.Match(menu, "href=\"([^\"]+)\">Configuration<").Groups[1].Value, "<h1>Configuration</h1>"),
            (configureLink, "<h1>Configuration</h1>")
        })
            Assert.Contains(title, await client.GetStringAsync(url));
    }

    /// <summary>
    /// One save with four changes must both store the valid values and show TestDataPlugin's
    /// refusal message. The posted LogModeId 30 reads back as IntegrationLogMode.ErrorsOnly, and
    /// the match attribute text is stored exactly as typed.
    /// </summary>
    [Fact]
    public async Task ConfigurationIsSavedAndOutOfRangeValuesRefused()
    {
        await using var host = new ShopHost();
        var client = host.CreateClient();

        var page = await SubmitAsync(client, "/Admin/Amazon/Configure", "save", ("LogRetentionDays", "45"), ("MaxAttempts", "7"), ("LogModeId", "30"), ("AsinMatchAttributes", "EAN = color"));
        Assert.Contains("value=\"45\"", page);
        Assert.Contains(TestDataPlugin.RefusalMessage, page);
        var settings = await host.Get<ISettingService>().LoadSettingAsync<AmazonMarketplaceSettings>();
        Assert.Equal((45, 7, IntegrationLogMode.ErrorsOnly, "EAN = color"), (settings.LogRetentionDays, settings.MaxAttempts, settings.LogMode, settings.AsinMatchAttributes));

        // MaxAttempts 101 is one above the allowed range of 1 to 100. The validator message shows
        // and the stored value stays 7 from the save above, so a refused save writes nothing.
        page = await SubmitAsync(client, "/Admin/Amazon/Configure", "save", ("MaxAttempts", "101"));
        Assert.Contains("Maximum attempts must be between 1 and 100.", page);
        Assert.Equal(7, (await host.Get<ISettingService>().LoadSettingAsync<AmazonMarketplaceSettings>()).MaxAttempts);
    }

    /// <summary>
    /// Each run button answers with its job's summary prefix; only the prefix is asserted.
    /// </summary>
    [Theory]
    [InlineData("run-import", "Order import: ")]
    [InlineData("run-tracking", "Tracking upload: ")]
    [InlineData("run-listings", "Listing upload: ")]
    [InlineData("run-pricequantity", "Price and quantity sync: ")]
    public async Task RunButtonsStartTheirJobs(string button, string result)
    {
        await using var host = new ShopHost();

        Assert.Contains(result, await SubmitAsync(host.CreateClient(), "/Admin/Amazon/Configure", button));
    }

    [Fact]
    public async Task LogFileIsDownloadedAndCleared()
    {
        await using var host = new ShopHost();
        var client = host.CreateClient();
        // Saves the configuration with showDebugInfo set before the trial and log file endpoints
        // are called directly.
        await SubmitAsync(client, "/Admin/Amazon/Configure", "save", ("showDebugInfo", "true"));

        Assert.Contains("The trial period cannot be renewed", WebUtility.HtmlDecode(await client.GetStringAsync("/Admin/AmazonMarketplace/ExtendTrial")));
        // The downloaded log text holds the licence refusal line. After ClearLogFile the same
        // download comes back empty.
        Assert.Contains("Licence stand-in: refused", await client.GetStringAsync("/Admin/AmazonMarketplace/GetLogFile"));
        Assert.Contains("The log file has been cleared.", await client.GetStringAsync("/Admin/AmazonMarketplace/ClearLogFile"));
        Assert.Empty(await client.GetStringAsync("/Admin/AmazonMarketplace/GetLogFile"));
    }

    /// <summary>
    /// Creates a US account and a DE account, then edits account 1 and deletes account 2. The test
    /// relies on ids 1 and 2 being given in creation order in the fresh host. save-continue lands
    /// on the new account's edit page.
    /// </summary>
    [Fact]
    public async Task AccountsAreCreatedEditedAndDeleted()
    {
        await using var host = new ShopHost();
        var client = host.CreateClient();

        await SubmitAsync(client, "/Admin/AmazonAccount/Create", "save", [("Name", "US shop"), .. _credentials]);
        var page = await SubmitAsync(client, "/Admin/AmazonAccount/Create", "save-continue", [("Name", "DE shop"), .. _credentials, ("MarketplaceId", "A1PA6795UKMFR9")]);
        Assert.Contains("<h1>Edit account: DE shop</h1>", page);
        page = await SubmitAsync(client, "/Admin/AmazonAccount/Edit/1", "save-continue", ("Name", "US main"), ("HandlingDays", "3"));
        Assert.Contains("value=\"3\"", page);
        // The delete response is not checked; the service read below shows only one account is
        // left.
        await client.PostAsync("/Admin/AmazonAccount/Delete/2", null);

        var account = (await host.Get<AmazonAccountService>().GetAllAccountsAsync(false)).Single();
        // The edit changed the name and handling days and left the client secret given at
        // creation.
        Assert.Equal(("US main", 3, "local-secret"), (account.Name, account.HandlingDays, account.ClientSecret));
        var list = await PostAsync(client, "/Admin/AmazonAccount/AccountList", ("Start", "0"), ("Length", "15"));
        // The list endpoint shows the marketplace's display name instead of its id.
        Assert.Equal("United States (amazon.com)", list.GetProperty("data")[0].GetProperty("marketplaceName").GetString());
    }

    /// <summary>
    /// A single submit with an empty name, handling days 0 (outside 1 to 30) and store 9 shows
    /// every validator message at once. No client secret is given. Nothing may be stored.
    /// </summary>
    [Fact]
    public async Task AccountFormShowsTheValidatorsMessages()
    {
        await using var host = new ShopHost();
        var client = host.CreateClient();

        var page = await SubmitAsync(client, "/Admin/AmazonAccount/Create", "save", ("Name", ""), ("HandlingDays", "0"), ("StoreId", "9"));

        Assert.Contains("The name is required.", page);
        Assert.Contains("Handling days must be between 1 and 30.", page);
        Assert.Contains("Please select a store.", page);
        Assert.Contains("The client secret is required.", page);
        Assert.Empty(await host.Get<AmazonAccountService>().GetAllAccountsAsync(false));
    }

    /// <summary>
    /// Covers three cases: valid credentials connect and name the store; a wrong secret fails at
    /// token exchange with HTTP 401 invalid_client; a marketplace the seller is not in fails with
    /// the list of marketplaces it is in. Each case writes exactly one log entry, which Single
    /// enforces.
    /// </summary>
    [Theory]
    [InlineData("local-secret", "ATVPDKIKX0DER", true, "Connected to the Amazon store Local Test Store.", "Connected to the store Local Test Store on United States (amazon.com)")]
    [InlineData("wrong-secret", "ATVPDKIKX0DER", false, "Connection test failed: LWA authentication failed: HTTP 401: invalid_client", "LWA authentication failed")]
    [InlineData("local-secret", "A13V1IB3VIYZZH", false, "Participating marketplaces: US (ATVPDKIKX0DER), DE (A1PA6795UKMFR9)", "The seller does not participate in France")]
    public async Task TestConnectionAsksTheSpApi(string secret, string marketplaceId, bool success, string message, string logged)
    {
        await using var host = new ShopHost();
        var client = host.CreateClient();
        await SubmitAsync(client, "/Admin/AmazonAccount/Create", "save", [("Name", "US shop"), .. _credentials]);

        // PostAsync keeps duplicate names, so the two credentials under test are filtered out of
        // the spread before their case values are added. Id 1 is the account created just above.
        var result = await PostAsync(client, "/Admin/AmazonAccount/TestConnection", [("Id", "1"), .. _credentials.Where(field => field.Item1 is not ("ClientSecret" or "MarketplaceId")), ("ClientSecret", secret), ("MarketplaceId", marketplaceId)]);

        Assert.Equal(success, result.GetProperty("success").GetBoolean());
        Assert.Contains(message, result.GetProperty("message").GetString());
        Assert.Contains(logged, (await host.Get<AmazonLogService>().SearchAsync()).Single().Message);
    }

    [Fact]
    public async Task LogsAreListedViewedAndCleared()
    {
        await using var host = new ShopHost();
        var client = host.CreateClient();
        var logService = host.Get<AmazonLogService>();
        // Four entries are written straight through AmazonLogService with different types and
        // levels, and only the first has details.
        await logService.LogAsync(null, AmazonLogType.Listing, AmazonLogLevel.Error, "first", "the details");
        await logService.LogAsync(null, AmazonLogType.Tracking, AmazonLogLevel.Warning, "second");
        await logService.LogAsync(null, AmazonLogType.Listing, AmazonLogLevel.Success, "third");
        await logService.LogAsync(null, AmazonLogType.General, AmazonLogLevel.Info, "fourth");
        // Returns the messages on the first page of up to 15 rows, joined with commas. This lets
        // one string assert both order and content, and an empty list gives an empty string.
        async Task<string> ListAsync(params (string, string)[] filter) =>
            string.Join(",", (await PostAsync(client, "/Admin/AmazonLog/LogList", [("Start", "0"), ("Length", "15"), .. filter]))
                .GetProperty("data").EnumerateArray().Select(row => row.GetProperty("message").GetString()));

        // Newest first: "fourth" was logged last.
        Assert.Equal("fourth,third,second,first", await ListAsync());
        Assert.Equal("third,first", await ListAsync(("LogTypeId", ((int)AmazonLogType.Listing).ToString())));
        Assert.Equal("second", await ListAsync(("LogLevelId", ((int)AmazonLogLevel.Warning).ToString())));
        // Entry 1 is "first", the only entry with details.
        Assert.Contains("the details", await client.GetStringAsync("/Admin/AmazonLog/View/1"));

        Assert.Contains("The log entries have been deleted.", await (await client.PostAsync("/Admin/AmazonLog/Delete/1", null)).Content.ReadAsStringAsync());
        // selectedIds is repeated so it binds as a list. After entry 1 was deleted, removing 2 and
        // 3 leaves only "fourth".
        await PostAsync(client, "/Admin/AmazonLog/DeleteSelected", ("selectedIds", "2"), ("selectedIds", "3"));
        Assert.Equal("fourth", await ListAsync());
        await PostAsync(client, "/Admin/AmazonLog/ClearAll");
        Assert.Equal("", await ListAsync());
    }
}
