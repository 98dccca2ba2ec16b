namespace LanteNo
{
    /// <summary>
    /// Canais em que as entidades sao registradas no EntityManager.
    /// </summary>
    public enum MessageChannel
    {
        BROADCAST_CHANNEL = 0
    }
}
