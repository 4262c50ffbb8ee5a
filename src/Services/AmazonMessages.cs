/*
 * Holds the fixed English texts of the order import errors and of the account connection check as
 * constants. The AMAZON1017 text ends in a colon and space so that the cause can follow it. The
 * connection check fragments carry their own spaces and punctuation, like the leading space of
 * ProductTypeSearchWarning, so they are joined without separators.
 */
namespace MelveVo.Plugin.Marketplace.Amazon.Services;

/// <summary>
/// Error texts of the order import
/// </summary>
public static class AmazonErrorMessages
{
    public const string For_AMAZON1017 = "AMAZON1017: The order items could not be loaded: ";
    public const string For_AMAZON1018 = "AMAZON1018: The order has no ordered items.";
    public const string For_AMAZON1019 = "AMAZON1019: The primary store currency is not set or has no rate.";
    public const string For_AMAZON1020 = "AMAZON1020: No language is available for the store.";
}

/// <summary>
/// Texts of the account connection check
/// </summary>
public static class AmazonResources
{
    public const string AccountValidationRequired = "Select a marketplace and save the refresh token, Client ID and Client Secret first.";
    public const string ConnectionCheckFailedPrefix = "Amazon connection check failed: ";
    public const string TextSeparator = ", ";
    public const string MarketplaceParticipationErrorPrefix = "The seller does not participate in ";
    public const string MarketplaceParticipationErrorMiddle = " (";
    public const string MarketplaceParticipationErrorSuffix = "). Participating marketplaces: ";
    public const string SuspendedListingsWarningPrefix = "The seller has suspended listings in ";
    public const string SuspendedListingsWarningSuffix = ".";
    public const string ProductTypeSearchWarning = " Product types could not be searched: ";
    public const string ConnectedStorePrefix = "Connected to the store ";
    public const string ConnectedStoreOn = " on ";
}
