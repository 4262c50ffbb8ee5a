using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Represents result of the Amazon API access operation
/// </summary>
/// <typeparam name="TResult">Type of data</typeparam>
public class AmazonResponse<TResult>
{
    #region Properties

    /// <summary>
    /// Gets or sets a value indicating whether we had success result from the API
    /// </summary>
    public bool IsSuccess { get; set; }

    /// <summary>
    /// Gets or sets the response status code
    /// </summary>
    public int StatusCode { get; set; }

    /// <summary>
    /// Gets or sets the request HTTP verb
    /// </summary>
    public string Method { get; set; }

    /// <summary>
    /// Gets or sets the request URL
    /// </summary>
    public string Url { get; set; }

    /// <summary>
    /// Gets or sets the request body
    /// </summary>
    public string RequestBody { get; set; }

    /// <summary>
    /// Gets or sets the response body
    /// </summary>
    public string Body { get; set; }

    /// <summary>
    /// Gets or sets the operation result data
    /// </summary>
    public TResult Data { get; set; }

    /// <summary>
    /// Gets or sets the error details if we had an API error
    /// </summary>
    public string Error { get; set; }

    /// <summary>
    /// Gets or sets the error code of a failed response
    /// </summary>
    public string ErrorCode { get; set; }

    /// <summary>
    /// Gets or sets whether the error is caused by an expired or missing Restricted Data Token
    /// </summary>
    public bool RestrictedDataTokenError { get; set; }

    /// <summary>
    /// Gets or sets the Amazon request id
    /// </summary>
    public string RequestId { get; set; }

    /// <summary>
    /// Gets or sets the duration in milliseconds of a live request
    /// </summary>
    public int DurationMs { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Composes complete details of an Amazon API operation (request, response and error)
    /// </summary>
    /// <returns>Operation details</returns>
    public string FormatDetails()
    {
        var content = new StringBuilder();
        content.AppendLine($"{Method}: {Url}");

        if (!string.IsNullOrEmpty(RequestBody))
            content.AppendLine(TryFormatBody(RequestBody));

        content.AppendLine();
        content.AppendLine(StatusCode > 0
            ? $"HTTP {StatusCode} in {DurationMs} ms{(string.IsNullOrEmpty(RequestId) ? string.Empty : $", Request ID {RequestId}")}"
            : string.Empty);

        if (!string.IsNullOrEmpty(Body))
            content.AppendLine(TryFormatBody(Body));

        if (!string.IsNullOrEmpty(Error))
        {
            content.AppendLine();
            content.AppendLine($"Error: {Error}");
        }

        return AmazonLogService.Truncate(content.ToString().TrimEnd(), AmazonDefaults.MaxLoggedBodyLength);
    }

    private static string TryFormatBody(string text)
    {
        try
        {
            return JsonConvert.DeserializeObject<JToken>(text, AmazonHttpClient.SerializerSettings)
                ?.ToString(Formatting.Indented) ?? text;
        }
        catch
        {
            return text;
        }
    }

    #endregion
}
