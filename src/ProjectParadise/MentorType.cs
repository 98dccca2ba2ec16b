namespace ProjectParadise
{
    /// <summary>
    /// The mentor's mood on a tip; MentorManager shows the matching picture from the mentor
    /// bundle.
    /// </summary>
    public enum MentorType
    {
        NORMAL,
        HAPPY,
        TIP,
        HELP
    }
}
