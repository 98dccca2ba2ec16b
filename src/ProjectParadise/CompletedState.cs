namespace ProjectParadise
{
    /// <summary>
    /// How a completed business left its territory: whether the territory was sustainable when the
    /// business was taken and whether it is sustainable now.
    /// </summary>
    public enum CompletedState
    {
        None,
        Keep_Sustainable,
        Made_Sustainable,
        Keep_Unsustainable,
        Made_Unsustainable
    }
}
