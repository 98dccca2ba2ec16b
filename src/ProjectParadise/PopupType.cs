namespace ProjectParadise
{
    /// <summary>
    /// Which popup prefab PopUpManager shows for a queued entry. Album reuses the generic prefab
    /// with its album parts switched on.
    /// </summary>
    public enum PopupType
    {
        Generic,
        DailyBonus,
        TwoTextButton,
        Album
    }
}
