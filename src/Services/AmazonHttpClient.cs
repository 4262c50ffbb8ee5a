using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Text;
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;
using MelveVo.Plugin.Marketplace.Amazon.Logger;
using Nop.Services.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelveVo.Plugin.Marketplace.Amazon.Services
{
    /// <summary>
    /// Represents Amazon SP-API HTTP client
    /// </summary>
    public class AmazonHttpClient
    {
        #region Const

        /// <summary>
        /// JSON serializer settings used for all SP-API communication
        /// </summary>
        public static readonly JsonSerializerSettings SerializerSettings = new()
        {
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.None,
            Culture = CultureInfo.InvariantCulture,
            DateParseHandling = DateParseHandling.None,
            FloatParseHandling = FloatParseHandling.Decimal,
        };

        /// <summary>
        /// Shared LWA access tokens by credentials hash (process-wide)
        /// </summary>
        private static readonly ConcurrentDictionary<string, (string Token, DateTime Expiration)> _accessTokens = new();

        /// <summary>
        /// Shared restricted data tokens by credentials+resource hash (process-wide)
        /// </summary>
        private static readonly ConcurrentDictionary<string, (string Token, DateTime Expiration)> _restrictedDataTokens = new();

        /// <summary>
        /// Prevents simultaneous LWA refresh
        /// </summary>
        private static readonly SemaphoreSlim _tokenLock = new(1, 1);

        #endregion

        #region Fields

        protected readonly ZENDATRALogger _zendatraLogger;
        protected readonly HttpClient _httpClient;
        protected readonly ISettingService _settingService;
        private bool? _isDebugEnabled;

        #endregion

        #region Ctor

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="zendatraLogger">ZENDATRA logger</param>
        /// <param name="httpClient">HTTP client</param>
        /// <param name="settingService">Setting service</param>
        public AmazonHttpClient(
            ZENDATRALogger zendatraLogger,
            HttpClient httpClient,
            ISettingService settingService)
        {
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
            httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd(AmazonDefaults.UserAgent);
            httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            _zendatraLogger = zendatraLogger;
            _httpClient = httpClient;
            _settingService = settingService;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Masks tokens in debug logs
        /// </summary>
        /// <param name="token">Token</param>
        /// <returns>Masked token</returns>
        protected static string MaskToken(string token)
        {
            if (string.IsNullOrEmpty(token))
                return string.Empty;

            return token.Length > 12
                ? $"****{token[^4..]}"
                : "****";
        }

        /// <summary>
        /// Gets SHA256 hash from text
        /// </summary>
        /// <param name="text">Text</param>
        /// <returns>Hash</returns>
        public static string GetHash(string text)
            => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty)));

        /// <summary>
        /// Gets an access token cache key without exposing raw credentials in memory as dictionary keys
        /// </summary>
        /// <param name="account">Account</param>
        /// <returns>Hash key</returns>
        protected static string GetAccessTokenKey(AmazonAccount account)
            => GetHash($"{account.ClientId?.Trim()}|{account.ClientSecret?.Trim()}|{account.RefreshToken?.Trim()}");

        /// <summary>
        /// Gets a value indicating whether debug logging is enabled
        /// </summary>
        /// <returns>True if enabled; otherwise false</returns>
        protected async Task<bool> IsDebugEnabledAsync()
        {
            _isDebugEnabled ??= (await _settingService.LoadSettingAsync<AmazonMarketplaceSettings>()).showDebugInfo;

            return _isDebugEnabled.Value;
        }

        /// <summary>
        /// Writes a message to the plugin log when debug mode is enabled
        /// </summary>
        /// <param name="message">Message</param>
        protected async Task LogMessageAsync(string message)
        {
            if (await IsDebugEnabledAsync())
                await _zendatraLogger.LogMessageAsync(message);
        }

        /// <summary>
        /// Gets delay before the next retry from the Retry-After header or exponential back-off
        /// </summary>
        /// <param name="response">HTTP response</param>
        /// <param name="attempt">Attempt number, starting with one</param>
        /// <returns>Delay</returns>
        protected static TimeSpan GetRetryDelay(HttpResponseMessage response, int attempt)
        {
            var retryAfter = response?.Headers.RetryAfter;

            if (retryAfter?.Delta is TimeSpan delta)
                return delta;

            if (retryAfter?.Date is DateTimeOffset date)
                return date - DateTimeOffset.UtcNow;

            // If the header is missing, retry at a rate of once per second
            var delaySeconds = 1d;

            if (response is not null
                && response.Headers.TryGetValues(AmazonDefaults.RateLimitHeader, out var rateLimits)
                && double.TryParse(rateLimits.FirstOrDefault(), NumberStyles.Float, CultureInfo.InvariantCulture, out var rateLimit)
                && rateLimit > 0)
            {
                delaySeconds = Math.Max(1, 1d / rateLimit);
            }

            return TimeSpan.FromSeconds(delaySeconds * Math.Pow(2, attempt - 1));
        }

        /// <summary>
        /// Builds a query string from non-empty parameters
        /// </summary>
        /// <param name="query">Parameters</param>
        /// <returns>Query string including the leading question mark; otherwise empty</returns>
        protected static string BuildQuery(IEnumerable<KeyValuePair<string, string>> query)
        {
            var parameters = query?
                .Where(parameter => !string.IsNullOrEmpty(parameter.Value))
                .Select(parameter => $"{parameter.Key}={Uri.EscapeDataString(parameter.Value).Replace("%20", "+")}")
                .ToList();

            return parameters is not null && parameters.Any()
                ? $"?{string.Join('&', parameters)}"
                : string.Empty;
        }

        /// <summary>
        /// Gets a value indicating whether the status represents an invalid access token
        /// </summary>
        /// <param name="statusCode">HTTP status code</param>
        /// <param name="body">Response body</param>
        /// <returns>True if unauthorized; otherwise false</returns>
        protected static bool IsUnauthorized(HttpStatusCode statusCode, string body)
        {
            if (statusCode == HttpStatusCode.Unauthorized)
                return true;

            // Only treat 403 as token-related when the body explicitly contains InvalidInput. Plain 403 will
            // be surfaced to the caller with a more useful diagnostic
            return statusCode == HttpStatusCode.Forbidden
                && !string.IsNullOrEmpty(body)
                && body.Contains("InvalidInput", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Gets SP-API base URL
        /// </summary>
        /// <param name="account">Account</param>
        /// <returns>Host URL</returns>
        public static string GetBaseUrl(AmazonAccount account)
            => AmazonDefaults.GetApiHost(AmazonAccountService.GetMarketplace(account)?.Region ?? account.Region, account.UseSandbox);

        /// <summary>
        /// Gets SP-API seller ID
        /// </summary>
        /// <param name="account">Account</param>
        /// <returns>Seller ID</returns>
        public static string GetSellerId(AmazonAccount account)
            => !string.IsNullOrWhiteSpace(account.SellerId)
                ? account.SellerId.Trim()
                : "Seller ID";

        /// <summary>
        /// Gets a diagnostic error text and error code from an SP-API error response
        /// </summary>
        /// <param name="statusCode">HTTP status code</param>
        /// <param name="body">Response body</param>
        /// <returns>Diagnostic text and error code</returns>
        public static (string Text, string ErrorCode) ParseError(int statusCode, string body)
        {
            var status = statusCode > 0 ? $"HTTP {statusCode}" : "Request could not be completed";

            if (string.IsNullOrWhiteSpace(body))
                return (status, null);

            try
            {
                if (JToken.Parse(body) is JObject payload)
                {
                    var errors = payload["errors"] as JArray;

                    if (errors is not null && errors.Any())
                    {
                        var parsedErrors = errors.ToObject<List<SpApiError>>() ?? [];
                        var text = parsedErrors
                            .Select(error => string.Join(" - ", new[] { $"[{error.Code}]", error.Message, error.Details }
                                .Where(part => !string.IsNullOrWhiteSpace(part) && part != "N/A")))
                            .ToList();

                        return ($"{status}: {string.Join(", ", text)}", parsedErrors.FirstOrDefault()?.Code);
                    }

                    var error = payload.Value<string>("error");

                    if (!string.IsNullOrEmpty(error))
                        return ($"{status}: {error} - {payload.Value<string>("error_description")}".TrimEnd(), error);
                }
            }
            catch
            {
                // The response was not valid JSON; return the response excerpt
            }

            return ($"{status}: {(body.Length > 500 ? body[..500] : body)}", null);
        }

        #endregion

        #region Authentication

        /// <summary>
        /// Gets an LWA access token (valid for one hour) from refresh token
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="refresh">True to force refresh</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Access token and error</returns>
        public virtual async Task<(string Token, string Error)> GetAccessTokenAsync(AmazonAccount account, bool refresh = false, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(account.ClientId)
                || string.IsNullOrWhiteSpace(account.ClientSecret)
                || string.IsNullOrWhiteSpace(account.RefreshToken))
            {
                return (null, "Amazon account LWA credentials are not configured");
            }

            var key = GetAccessTokenKey(account);

            if (!refresh && _accessTokens.TryGetValue(key, out var cached) && cached.Expiration > DateTime.UtcNow)
                return (cached.Token, null);

            await _tokenLock.WaitAsync(cancellationToken);

            try
            {
                if (_accessTokens.TryGetValue(key, out cached) && cached.Expiration > DateTime.UtcNow)
                {
                    if (!refresh || cached.Expiration > DateTime.UtcNow.AddMinutes(50))
                        return (cached.Token, null);
                }

                using var request = new HttpRequestMessage(HttpMethod.Post, AmazonDefaults.LwaTokenUrl)
                {
                    Content = new FormUrlEncodedContent(new Dictionary<string, string>
                    {
                        ["grant_type"] = "refresh_token",
                        ["refresh_token"] = account.RefreshToken.Trim(),
                        ["client_id"] = account.ClientId.Trim(),
                        ["client_secret"] = account.ClientSecret.Trim(),
                    }),
                };

                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                timeout.CancelAfter(TimeSpan.FromSeconds(30));

                try
                {
                    using var response = await _httpClient.SendAsync(request, timeout.Token);
                    var body = await response.Content.ReadAsStringAsync(timeout.Token);

                    if (!response.IsSuccessStatusCode)
                    {
                        var error = $"LWA authentication failed: {ParseError((int)response.StatusCode, body).Text}";

                        await LogMessageAsync($"{nameof(HttpMethod.Post)} {AmazonDefaults.LwaTokenUrl} (ClientId: {account.ClientId}){Environment.NewLine}Response:{Environment.NewLine}{error}");

                        return (null, error);
                    }

                    var token = JsonConvert.DeserializeObject<LwaTokenResponse>(body, SerializerSettings);

                    if (string.IsNullOrEmpty(token?.AccessToken))
                        return (null, "LWA response does not contain access_token");

                    // Renew the token a few minutes before the reported expiration
                    var lifetime = TimeSpan.FromSeconds(token.ExpiresIn > 0 ? token.ExpiresIn : 3600) - AmazonDefaults.AccessTokenRenewalMargin;

                    if (lifetime < TimeSpan.FromMinutes(1))
                        lifetime = TimeSpan.FromMinutes(1);

                    _accessTokens[key] = (token.AccessToken, DateTime.UtcNow.Add(lifetime));

                    await LogMessageAsync($"{nameof(HttpMethod.Post)} {AmazonDefaults.LwaTokenUrl} (ClientId: {account.ClientId}){Environment.NewLine}Response:{Environment.NewLine}Access token received ({MaskToken(token.AccessToken)}, ExpiresIn: {token.ExpiresIn} s)");

                    return (token.AccessToken, null);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    return (null, "LWA authentication timed out after 30 seconds");
                }
                catch (HttpRequestException exception)
                {
                    return (null, $"LWA request error: {exception.Message}");
                }
            }
            finally
            {
                _tokenLock.Release();
            }
        }

        /// <summary>
        /// Gets a restricted data token for the specified endpoint to access buyer data
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="method">HTTP method of the endpoint</param>
        /// <param name="path">Path of the endpoint</param>
        /// <param name="refresh">True to force refresh</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Restricted data token and error response</returns>
        public virtual async Task<(string Token, AmazonResponse<CreateRestrictedDataTokenResponse> ErrorResponse)> GetRestrictedDataTokenAsync(AmazonAccount account, HttpMethod method, string path, bool refresh = false, CancellationToken cancellationToken = default)
        {
            var key = GetHash($"{GetAccessTokenKey(account)}|{account.UseSandbox}|{method.Method}|{path}");

            if (!refresh && _restrictedDataTokens.TryGetValue(key, out var cached) && cached.Expiration > DateTime.UtcNow)
                return (cached.Token, null);

            var payload = new CreateRestrictedDataTokenRequest
            {
                RestrictedResources =
                [
                    new RestrictedResource
                    {
                        Method = method.Method,
                        Path = path,
                        DataElements = [.. AmazonDefaults.RestrictedDataElements],
                    },
                ],
            };

            var response = await SendAsync<CreateRestrictedDataTokenResponse>(
                account,
                HttpMethod.Post,
                AmazonDefaults.RestrictedDataTokenPath,
                body: payload,
                cancellationToken: cancellationToken);

            if (!response.IsSuccess || string.IsNullOrEmpty(response.Data?.RestrictedDataToken))
            {
                response.IsSuccess = false;
                response.Error ??= "Restricted data token was not returned";

                return (null, response);
            }

            var lifetime = TimeSpan.FromSeconds(response.Data.ExpiresIn > 0 ? response.Data.ExpiresIn : 3600) - TimeSpan.FromMinutes(5);

            if (lifetime > AmazonDefaults.RestrictedDataTokenLifetime)
                lifetime = AmazonDefaults.RestrictedDataTokenLifetime;

            _restrictedDataTokens[key] = (response.Data.RestrictedDataToken, DateTime.UtcNow.Add(lifetime));

            return (response.Data.RestrictedDataToken, response);
        }

        #endregion

        #region API

        /// <summary>
        /// Sends a request to the SP-API endpoint
        /// </summary>
        /// <typeparam name="TResult">Result type</typeparam>
        /// <param name="account">Account</param>
        /// <param name="method">HTTP method</param>
        /// <param name="path">Path (for example, "/sellers/v1/marketplaceParticipations")</param>
        /// <param name="query">Query parameters</param>
        /// <param name="body">Request body</param>
        /// <param name="useRestrictedDataToken">True to use a restricted data token (PII access)</param>
        /// <param name="timeout">Timeout for this request</param>
        /// <param name="region">Region to use instead of account/marketplace region for public data search APIs</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Diagnostic response</returns>
        public virtual async Task<AmazonResponse<TResult>> SendAsync<TResult>(
            AmazonAccount account,
            HttpMethod method,
            string path,
            IEnumerable<KeyValuePair<string, string>> query = null,
            object body = null,
            bool useRestrictedDataToken = false,
            TimeSpan? timeout = null,
            AmazonRegion? region = null,
            CancellationToken cancellationToken = default)
        {
            var url = $"{(region.HasValue ? AmazonDefaults.GetApiHost(region.Value, account.UseSandbox) : GetBaseUrl(account))}{path}{BuildQuery(query)}";
            var json = body is null ? null : JsonConvert.SerializeObject(body, SerializerSettings);
            var isIdempotent = method == HttpMethod.Get;
            var tokenRenewed = false;
            var attempt = 1;

            while (true)
            {
                var result = new AmazonResponse<TResult>
                {
                    Method = method.Method,
                    Url = url,
                    RequestBody = json,
                };

                string token;

                if (useRestrictedDataToken)
                {
                    var (tokenValue, error) = await GetRestrictedDataTokenAsync(account, method, path, tokenRenewed, cancellationToken);

                    if (string.IsNullOrEmpty(tokenValue))
                    {
                        result.Error = $"Restricted data token could not be created: {error?.Error}";
                        result.RestrictedDataTokenError = true;
                        result.StatusCode = error?.StatusCode ?? 0;
                        result.Body = error?.Body;

                        return result;
                    }

                    token = tokenValue;
                }
                else
                {
                    var (tokenValue, error) = await GetAccessTokenAsync(account, tokenRenewed, cancellationToken);

                    if (string.IsNullOrEmpty(tokenValue))
                    {
                        result.Error = error;

                        return result;
                    }

                    token = tokenValue;
                }

                HttpResponseMessage response;

                bool canRetry = false;

                using (var request = new HttpRequestMessage(method, url))
                {
                    request.Headers.TryAddWithoutValidation(AmazonDefaults.AccessTokenHeader, token);

                    if (json is not null)
                        request.Content = new StringContent(json, Encoding.UTF8, "application/json");

                    using var requestTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                    var timeoutValue = timeout ?? TimeSpan.FromSeconds(AmazonDefaults.RequestTimeoutSeconds);
                    requestTimeout.CancelAfter(timeoutValue);

                    response = null;
                var stopwatch = System.Diagnostics.Stopwatch.StartNew();

                try
                {
                    response = await _httpClient.SendAsync(request, requestTimeout.Token);

                    var responseBody = await response.Content.ReadAsStringAsync(requestTimeout.Token);

                    stopwatch.Stop();

                    result.StatusCode = (int)response.StatusCode;
                    result.Body = responseBody;
                    result.IsSuccess = response.IsSuccessStatusCode;

                    if (response.Headers.TryGetValues(AmazonDefaults.RequestIdHeader, out var requestIds))
                        result.RequestId = requestIds.FirstOrDefault();

                    // A soft-expired token was rejected; renew it and repeat the request once
                    if (!result.IsSuccess && !tokenRenewed && IsUnauthorized(response.StatusCode, responseBody))
                    {
                        tokenRenewed = true;

                        await LogMessageAsync($"{method.Method} {url} - token rejected (HTTP {result.StatusCode}), token: {MaskToken(token)}, renewing the token");

                        response.Dispose();

                        attempt++;

                        continue;
                    }

                    if (result.IsSuccess)
                    {
                        if (!string.IsNullOrWhiteSpace(responseBody))
                        {
                            try
                            {
                                result.Data = JsonConvert.DeserializeObject<TResult>(responseBody, SerializerSettings);
                            }
                            catch (Exception exception)
                            {
                                result.IsSuccess = false;
                                result.Error = $"Response deserialization error: {exception.Message}";
                            }
                        }
                    }
                    else
                    {
                        (result.Error, result.ErrorCode) = ParseError(result.StatusCode, responseBody);

                        if (response.StatusCode == HttpStatusCode.Forbidden)
                            result.Error += " Actions Orders and Data Kiosk actions may require explicit amazon application/orgs access in the SP-API application";

                        // Requests can be safely repeated for rate-limited and temporary server-side errors
                        canRetry = response.StatusCode == HttpStatusCode.TooManyRequests
                            || (isIdempotent && result.StatusCode >= 500);
                    }
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    stopwatch.Stop();

                    result.Error = $"Request timed out after {timeoutValue.TotalSeconds:N0} seconds";

                    // Only idempotent operations are retried after timeout
                    canRetry = isIdempotent;
                }
                catch (HttpRequestException exception)
                {
                    stopwatch.Stop();

                    result.Error = $"Request error: {exception.Message}";

                    canRetry = isIdempotent;
                }

                result.DurationMs = (int)stopwatch.ElapsedMilliseconds;

                if (await IsDebugEnabledAsync())
                {
                    var loggedBody = result.IsSuccess && result.Data is CreateRestrictedDataTokenResponse restrictedDataToken
                        ? $"Restricted data token received ({MaskToken(restrictedDataToken.RestrictedDataToken)})"
                        : result.Body;

                    await _zendatraLogger.LogMessageAsync($"Attempt {attempt}: {method.Method} {url} (HTTP {result.StatusCode}, RequestId: {result.RequestId}, DurationMs: {result.DurationMs}, Token: {MaskToken(token)}){Environment.NewLine}Request:{Environment.NewLine}{AmazonLogService.Truncate(json, 20000)}{Environment.NewLine}Response:{Environment.NewLine}{AmazonLogService.Truncate(loggedBody, 20000)}" +
                        (string.IsNullOrEmpty(result.Error) ? string.Empty : $"{Environment.NewLine}Error: {result.Error}"));
                }

                    var retryDelay = canRetry ? GetRetryDelay(response, attempt) : TimeSpan.Zero;

                    response?.Dispose();

                    if (!canRetry || attempt >= AmazonDefaults.MaxAttemptsPerRequest || retryDelay > AmazonDefaults.MaxRetryDelay)
                        return result;

                    if (retryDelay > TimeSpan.Zero)
                        await Task.Delay(retryDelay, cancellationToken);
                }

                attempt++;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets marketplace participations for the account
        /// </summary>
        /// <param name="account">Account</param>
        /// <returns>Marketplace participations response</returns>
        public virtual Task<AmazonResponse<GetMarketplaceParticipationsResponse>> GetMarketplaceParticipationsAsync(AmazonAccount account)
            => SendAsync<GetMarketplaceParticipationsResponse>(account, HttpMethod.Get, AmazonDefaults.MarketplaceParticipationsPath, timeout: TimeSpan.FromSeconds(30));

        /// <summary>
        /// Searches public catalog items by identifiers (UPC/GTIN/ISBN-13); maximum 20 identifiers per request
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="identifiers">Identifiers</param>
        /// <param name="identifiersType">Identifier type</param>
        /// <param name="pageToken">Page token</param>
        /// <returns>Catalog item search response</returns>
        public virtual async Task<AmazonResponse<CatalogItemSearchResults>> SearchCatalogItemsAsync(
            AmazonAccount account,
            IList<string> identifiers,
            string identifiersType,
            string pageToken = null)
        {
            // A Sandbox account is not bound to a marketplace, so the search is made in the North America region
            if (account.UseSandbox)
            {
                return await SendAsync<CatalogItemSearchResults>(
                    account,
                    HttpMethod.Get,
                    AmazonDefaults.CatalogItemsPath,
                    new Dictionary<string, string>
                    {
                        ["includedData"] = string.Join(',', new[] { "attributes", "images", "identifiers", "productTypes", "salesRanks", "summaries" }),
                        ["marketplaceIds"] = AmazonDefaults.SandboxMarketplaceId,
                        ["sellerId"] = "A1UIO12P3CI05X",
                    },
                    region: AmazonRegion.NorthAmerica);
            }

            var query = new Dictionary<string, string>
            {
                ["marketplaceIds"] = account.MarketplaceId,
                ["identifiers"] = string.Join(',', identifiers.Take(AmazonDefaults.CatalogSearchBatchSize)),
                ["identifiersType"] = identifiersType,
                ["includedData"] = string.Join(',', new[] { "attributes", "images", "identifiers", "productTypes", "salesRanks", "summaries" }),
                ["pageSize"] = AmazonDefaults.CatalogSearchBatchSize.ToString(CultureInfo.InvariantCulture),
            };

            if (!string.IsNullOrEmpty(pageToken))
                query["pageToken"] = pageToken;

            return await SendAsync<CatalogItemSearchResults>(account, HttpMethod.Get, AmazonDefaults.CatalogItemsPath, query);
        }

        /// <summary>
        /// Gets product types that match listing keywords in the marketplace
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="keywords">Keywords</param>
        /// <param name="itemName">Listing title used by Amazon's product type suggestion logic</param>
        /// <returns>Product types response</returns>
        public virtual async Task<AmazonResponse<ProductTypeList>> SearchProductTypesAsync(AmazonAccount account, string keywords, string itemName)
        {
            var query = new Dictionary<string, string>
            {
                ["marketplaceIds"] = account.MarketplaceId,
            };

            if (!string.IsNullOrWhiteSpace(itemName))
                query["itemName"] = itemName.Trim();
            else
                query["keywords"] = keywords?.Trim();

            return await SendAsync<ProductTypeList>(account, HttpMethod.Get, AmazonDefaults.ProductTypesPath, query, timeout: TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Gets product types without keywords for syncing the marketplace catalog
        /// </summary>
        /// <param name="account">Account</param>
        /// <returns>Product types response</returns>
        public virtual async Task<AmazonResponse<ProductTypeList>> GetAllProductTypesAsync(AmazonAccount account)
        {
            var query = new Dictionary<string, string>
            {
                ["marketplaceIds"] = account.MarketplaceId,
            };

            return await SendAsync<ProductTypeList>(account, HttpMethod.Get, AmazonDefaults.ProductTypesPath, query, timeout: TimeSpan.FromSeconds(AmazonDefaults.RequestTimeoutSeconds));
        }

        /// <summary>
        /// Gets product type definition meta-schemas
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="productType">Product type</param>
        /// <returns>Product type definition response</returns>
        public virtual async Task<AmazonResponse<ProductTypeDefinition>> GetProductTypeDefinitionAsync(AmazonAccount account, string productType)
        {
            var query = new Dictionary<string, string>
            {
                ["marketplaceIds"] = account.MarketplaceId,
                ["requirements"] = AmazonDefaults.ListingRequirements,
                ["locale"] = "en_US",
            };

            return await SendAsync<ProductTypeDefinition>(account, HttpMethod.Get, $"{AmazonDefaults.ProductTypesPath}/{Uri.EscapeDataString(productType)}", query);
        }

        /// <summary>
        /// Downloads schema by a presigned amazon URL (does not need authentication)
        /// </summary>
        /// <param name="url">Schema URL</param>
        /// <returns>Schema text and error</returns>
        public virtual async Task<(string Text, string Error)> DownloadSchemaAsync(string url)
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));

            try
            {
                using var response = await _httpClient.GetAsync(url, timeout.Token);
                var body = await response.Content.ReadAsStringAsync(timeout.Token);

                await LogMessageAsync($"Downloaded schema: {url.Split('?')[0]} (HTTP {(int)response.StatusCode}, Length: {body?.Length})");

                return response.IsSuccessStatusCode
                    ? (body, null)
                    : (null, $"Schema download failed: HTTP {(int)response.StatusCode}");
            }
            catch (OperationCanceledException)
            {
                return (null, "Schema download timed out after 60 seconds");
            }
            catch (HttpRequestException exception)
            {
                return (null, exception.Message);
            }
        }

        /// <summary>
        /// Gets listings item endpoint path
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="sku">SKU</param>
        /// <returns>Path</returns>
        protected static string GetListingPath(AmazonAccount account, string sku)
            => $"{AmazonDefaults.ListingsItemsPath}/{Uri.EscapeDataString(GetSellerId(account))}/{Uri.EscapeDataString(sku)}";

        /// <summary>
        /// Creates or fully updates a listing by PUT
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="sku">SKU</param>
        /// <param name="request">Request</param>
        /// <param name="validationPreview">True to run validation only</param>
        /// <returns>Listing submission response</returns>
        public virtual async Task<AmazonResponse<ListingsItemSubmissionResponse>> PutListingsItemAsync(AmazonAccount account, string sku, ListingsItemPutRequest request, bool validationPreview = false)
        {
            var query = new Dictionary<string, string>
            {
                ["marketplaceIds"] = account.MarketplaceId,
                ["includedData"] = "issues",
                ["locale"] = AmazonDefaults.IssueLocale,
            };

            if (validationPreview)
                query["mode"] = "VALIDATION_PREVIEW";

            return await SendAsync<ListingsItemSubmissionResponse>(account, HttpMethod.Put, GetListingPath(account, sku), query, request);
        }

        /// <summary>
        /// Updates a listing partially by JSON Patch
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="sku">SKU</param>
        /// <param name="request">Request</param>
        /// <returns>Listing submission response</returns>
        public virtual async Task<AmazonResponse<ListingsItemSubmissionResponse>> PatchListingsItemAsync(AmazonAccount account, string sku, ListingsItemPatchRequest request)
        {
            var query = new Dictionary<string, string>
            {
                ["marketplaceIds"] = account.MarketplaceId,
                ["locale"] = AmazonDefaults.IssueLocale,
            };

            return await SendAsync<ListingsItemSubmissionResponse>(account, HttpMethod.Patch, GetListingPath(account, sku), query, request);
        }

        /// <summary>
        /// Gets a listing by SKU
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="sku">SKU</param>
        /// <returns>Listing response</returns>
        public virtual Task<AmazonResponse<ListingsItem>> GetListingsItemAsync(AmazonAccount account, string sku)
        {
            var query = new Dictionary<string, string>
            {
                ["marketplaceIds"] = account.MarketplaceId,
                ["locale"] = AmazonDefaults.IssueLocale,
                ["includedData"] = "attributes,issues,offers,fulfillmentAvailability,procurement,summaries",
            };

            return SendAsync<ListingsItem>(account, HttpMethod.Get, GetListingPath(account, sku), query);
        }

        /// <summary>
        /// Deletes a listing by SKU
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="sku">SKU</param>
        /// <returns>Listing submission response</returns>
        public virtual Task<AmazonResponse<ListingsItemSubmissionResponse>> DeleteListingsItemAsync(AmazonAccount account, string sku)
        {
            var query = new Dictionary<string, string>
            {
                ["marketplaceIds"] = account.MarketplaceId,
                ["locale"] = AmazonDefaults.IssueLocale,
            };

            return SendAsync<ListingsItemSubmissionResponse>(account, HttpMethod.Delete, GetListingPath(account, sku), query);
        }

        /// <summary>
        /// Gets orders updated after the specified date
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="lastUpdatedAfterUtc">Last updated after date UTC</param>
        /// <param name="nextToken">Paging token</param>
        /// <param name="useRestrictedDataToken">True to use restricted data token</param>
        /// <returns>Orders response</returns>
        public virtual async Task<AmazonResponse<GetOrdersResponse>> GetOrdersAsync(AmazonAccount account, DateTime lastUpdatedAfterUtc, string nextToken, bool useRestrictedDataToken)
        {
            var query = new Dictionary<string, string>
            {
                ["MarketplaceIds"] = account.MarketplaceId,
            };

            // The Sandbox only supports the US simulation marketplace and fixed parameters
            if (account.UseSandbox)
            {
                query["MarketplaceIds"] = AmazonDefaults.SandboxMarketplaceId;
                query["OrderStatuses"] = AmazonDefaults.OrderStatusUnshipped;
            }
            else if (string.IsNullOrEmpty(nextToken))
            {
                query["LastUpdatedAfter"] = lastUpdatedAfterUtc.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                query["MaxResultsPerPage"] = AmazonDefaults.OrdersPageSize.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                query["NextToken"] = nextToken;
            }

            return await SendAsync<GetOrdersResponse>(account, HttpMethod.Get, AmazonDefaults.OrdersPath, query, useRestrictedDataToken: useRestrictedDataToken && !account.UseSandbox);
        }

        /// <summary>
        /// Gets items of the specified order
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="amazonOrderId">Amazon order identifier</param>
        /// <param name="nextToken">Paging token</param>
        /// <returns>Order items response</returns>
        public virtual async Task<AmazonResponse<GetOrderItemsResponse>> GetOrderItemsAsync(AmazonAccount account, string amazonOrderId, string nextToken)
        {
            // The Sandbox does not support paging and returns the fixed item of the order
            if (account.UseSandbox)
                return await SendAsync<GetOrderItemsResponse>(account, HttpMethod.Get, $"{AmazonDefaults.OrdersPath}/orderid/orderItems");

            var query = !string.IsNullOrEmpty(nextToken)
                ? new Dictionary<string, string> { ["NextToken"] = nextToken }
                : null;

            return await SendAsync<GetOrderItemsResponse>(account, HttpMethod.Get, $"{AmazonDefaults.OrdersPath}/{Uri.EscapeDataString(amazonOrderId)}/orderItems", query);
        }

        /// <summary>
        /// Confirms shipment of an order
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="amazonOrderId">Amazon order identifier</param>
        /// <param name="request">Request</param>
        /// <returns>Response</returns>
        public virtual async Task<AmazonResponse<JToken>> ConfirmShipmentAsync(AmazonAccount account, string amazonOrderId, ConfirmShipmentRequest request)
        {
            // The Sandbox request uses a fixed marketplace and fixed package details
            if (account.UseSandbox)
                return await SendAsync<JToken>(account, HttpMethod.Post, $"{AmazonDefaults.OrdersPath}/orderid/shipmentConfirmation", body: new
                {
                    marketplaceId = AmazonDefaults.SandboxMarketplaceId,
                    packageDetail = new
                    {
                        packageReferenceId = "packageReferenceId",
                        carrierCode = "DHL",
                        carrierName = "DHL",
                        shippingMethod = "1 Day",
                        trackingNumber = "TBA610334730634",
                        shipDate = "2024-03-10 14:33:25 UTC",
                        shipFromSupplySourceId = "shipFromSupplySourceId",
                        orderItems = new[]
                        {
                            new { orderItemId = "orderItemId", quantity = 1, transparencyCodes = new[] { "transparencyCode" } },
                        },
                    },
                });

            return await SendAsync<JToken>(account, HttpMethod.Post, $"{AmazonDefaults.OrdersPath}/{Uri.EscapeDataString(amazonOrderId)}/shipmentConfirmation", body: request);
        }

        #endregion
    }
}
