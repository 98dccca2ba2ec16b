namespace LanteNo
{
    /// <summary>
    /// Mensagens trocadas entre os jogadores controlados pela CPU e o jogo.
    /// </summary>
    public enum MessageType
    {
        NO_MESSAGE = 0,
        TURN_GOOD,
        TURN_BAD,
        MAKE_OFFER,
        ANALYZE_ALL_OFFERS,
        CHECK_OFFER_LIST
    }
}
