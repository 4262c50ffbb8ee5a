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
    public const string LACMSG_AccountValidationRequired = "Select a marketplace and save the refresh token, Client ID and Client Secret first.";
    public const string LACMSG_MarketplaceValidationFailurePrefix = "Amazon connection check failed: ";
    public const string LACMSG_TextSeparator = ", ";
    public const string LACMSG_MarketplaceParticipationErrorPrefix = "The seller does not participate in ";
    public const string LACMSG_MarketplaceParticipationErrorMiddle = " (";
    public const string LACMSG_MarketplaceParticipationErrorSuffix = "). Participating marketplaces: ";
    public const string LACMSG_SuspendedListingsWarningPrefix = "The seller has suspended listings in ";
    public const string LACMSG_SuspendedListingsWarningSuffix = ".";
    public const string LACMSG_ProductTypesValidationWarning = " Product types could not be searched: ";
    public const string LACMSG_ConnectedStorePrefix = "Connected to the store ";
    public const string LACMSG_ConnectedStoreFrom = " on ";
}
