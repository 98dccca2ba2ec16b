namespace ProjectParadise
{
    /// <summary>
    /// The step a player has reached in the completed-business sequence, in the order the steps
    /// run. Stored in the room as an int, so a rejoining player resumes at the same step; None
    /// (0) means no sequence is running.
    /// </summary>
    public enum PlayerCompleteBusinessState
    {
        None = 0,
        Roll_Enrepreneur_Dice,
        Roll_Investor_Dice,
        Get_Insight_Card,
        Apply_Insight,
        Back_Territory,
        Select_New_Territory,
        Apply_Xp
    }
}
