/*
 * Checks that an Amazon account can reach the Selling Partner API, and returns the store name or a
 * validation error, plus an optional warning. It first requires credentials and a known
 * marketplace. It then fetches the marketplace participations and, outside sandbox, requires
 * participation in the account's own marketplace. Last, it probes the product type search, whose
 * failure only adds a warning. Each failure and the final success are written to the account's
 * connection log.
 */
using MelveVo.Plugin.Marketplace.Amazon.Api;
using MelveVo.Plugin.Marketplace.Amazon.Domain;

namespace MelveVo.Plugin.Marketplace.Amazon.Services;

public partial class AmazonManager
{
	#region Methods

	public async Task<(string StoreName, string ValidationError, string ValidationWarning)> TestConnectionAsync(AmazonAccount account)
	{
		ArgumentNullException.ThrowIfNull(account);

		var marketplace = AmazonAccountService.GetMarketplace(account);
		// Missing credentials or an unknown marketplace end the check before any HTTP call is
		// made.
		if (!AmazonAccountService.HasCredentials(account) || marketplace is null)
			return (StoreName: null, ValidationError: AmazonResources.AccountValidationRequired, ValidationWarning: null);

		var response = await _amazonHttpClient.GetMarketplaceParticipationsAsync(account);
		if (!response.IsSuccess)
		{
			await _logService.LogAsync(account, AmazonLogType.Connection, AmazonLogLevel.Error,
				$"{AmazonResources.ConnectionCheckFailedPrefix}{response.Error}", response.FormatDetails());

			return (StoreName: null, ValidationError: response.Error, ValidationWarning: null);
		}

		// The marketplace id match ignores case, so a stored id in a different case still finds
		// its participation.
		var participation = response.Data?.Payload?
			.FirstOrDefault(item => item.Marketplace is not null &&
				string.Equals(item.Marketplace.Id, account.MarketplaceId, StringComparison.OrdinalIgnoreCase));

		// Sandbox accounts skip the participation check, so a sandbox call passes even when no
		// participation matches the account's marketplace id.
		if (!account.UseSandbox && participation?.Participation?.IsParticipating != true)
		{
			var participatingMarketplaces = string.Join(AmazonResources.TextSeparator,
				response.Data?.Payload?
					.Where(item => item.Participation?.IsParticipating == true)
					.Select(item => $"{item.Marketplace?.CountryCode} ({item.Marketplace?.Id})") ?? []);

			var error = $"{AmazonResources.MarketplaceParticipationErrorPrefix}{marketplace.DisplayName}{AmazonResources.MarketplaceParticipationErrorMiddle}{account.MarketplaceId}{AmazonResources.MarketplaceParticipationErrorSuffix}{participatingMarketplaces}";
			await _logService.LogAsync(account, AmazonLogType.Connection, AmazonLogLevel.Error, error, response.FormatDetails());
			return (StoreName: null, ValidationError: error, ValidationWarning: null);
		}

		// Without a matching participation, the store name falls back to the first participation's
		// store name.
		var storeName = participation?.StoreName ?? response.Data?.Payload?.FirstOrDefault()?.StoreName;
		var warning = participation?.Participation?.HasSuspendedListings == true
			? $"{AmazonResources.SuspendedListingsWarningPrefix}{marketplace.DisplayName}{AmazonResources.SuspendedListingsWarningSuffix}"
			: null;

		var productTypesResponse = await _amazonHttpClient.SearchProductTypesAsync(account, "*", null);
		if (!productTypesResponse.IsSuccess)
		{
			// This text is appended to any suspended-listings warning; on return the result is
			// trimmed, and blank text becomes null.
			warning = $"{warning}{AmazonResources.ProductTypeSearchWarning}{productTypesResponse.Error}";
			await _logService.LogAsync(account, AmazonLogType.Connection, AmazonLogLevel.Warning, warning, productTypesResponse.FormatDetails());
		}

		await _logService.LogAsync(account, AmazonLogType.Connection, AmazonLogLevel.Success,
			$"{AmazonResources.ConnectedStorePrefix}{storeName}{AmazonResources.ConnectedStoreOn}{marketplace.DisplayName}", response.FormatDetails());

		return (StoreName: storeName, ValidationError: null, ValidationWarning: string.IsNullOrWhiteSpace(warning) ? null : warning.Trim());
	}
	#endregion
}
