namespace ProjectParadise
{
    /// <summary>
    /// An avatar's resource kinds. The name, lower-cased with a capital first letter (for example
    /// "Technology"), is the key of its label in the "General" texts. NONE marks no resource.
    /// </summary>
    public enum ResourceType
    {
        NONE,
        PEOPLE,
        NATURAL,
        TALENT,
        TECHNOLOGY,
        KNOWLEDGE
    }
}
