namespace ProjectParadise
{
    /// <summary>
    /// Business card tier. The order matters: Deck draws the first card at or below the tier that
    /// the player's level allows.
    /// </summary>
    public enum CardDificulty
    {
        Easy,
        Medium,
        Hard,
        VeryHard
    }
}
