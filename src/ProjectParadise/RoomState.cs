namespace ProjectParadise
{
    /// <summary>
    /// Stage of an online match, stored in the room as an int. None (0) is a room where nobody has
    /// started the territory selection yet.
    /// </summary>
    public enum RoomState
    {
        None = 0,
        Select_Initial_Territory,
        Playing
    }
}
