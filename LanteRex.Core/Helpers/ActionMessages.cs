namespace LanteRex.Core.Helpers
{
    /// <summary>
    /// The messages broadcast through the MvvmLight messenger. The connectivity messages go by
    /// several names; each name of the same state has the same value.
    /// </summary>
    public enum ActionMessages
    {
        AppService,
        AttemptingMobilityLoginOnStartup,
        CabinetDataDeleted,
        CancelFileAction,
        ForceCloseAllPages,
        MobilityServiceAvailable,
        MobilityServiceUnavailable,
        MobilitySignOutRequired,
        NoTaskData,
        OnSessionInfoUpdated,
        PreferredIndexChanged,
        PrivacyStatementUpdated,
        RefreshDocuments,
        RefreshIndexesConfiguration,
        RefreshPreferredIndexes,
        ReloadCabinetIndexes,
        SessionStateChanged,
        SettingsUpdated,
        ShowDocumentListWithoutHeaderView,
        SwitchedToNormalMode,
        TokenGenerationFailed,

        ConnectivityMessageForNetworkConnected = MobilityServiceAvailable,
        HasInternetAccess = MobilityServiceAvailable,
        InternetAccessAvailable = MobilityServiceAvailable,
        OnlineMode = MobilityServiceAvailable,
        ConnectivityMessageForNetworkLost = MobilityServiceUnavailable,
        NoInternetAccess = MobilityServiceUnavailable,
        OfflineMode = MobilityServiceUnavailable
    }
}
