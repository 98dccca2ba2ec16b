namespace TelvaVik
{
    /// <summary>
    /// The kind of card SelectCardScreen is drawing.
    /// </summary>
    public enum CardType
    {
        Business,
        Insight,
        Challenge
    }
}
