namespace LanteNo
{
    /// <summary>
    /// Tipos de entidade que recebem mensagens por tipo (MessageDispatcher).
    /// </summary>
    public enum EntityType
    {
        DEFAULT_ENTITY_TYPE = 0
    }
}
