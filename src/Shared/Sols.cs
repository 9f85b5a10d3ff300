namespace Shared
{
    /// <summary>
    /// The medal of a correct hit, by its raw score.
    /// </summary>
    public enum Sols
    {
        Gold,
        Silver,
        Bronze,
        Green,
    }
}
