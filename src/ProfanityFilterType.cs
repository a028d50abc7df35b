/// <summary>
/// Named levels of profanity filtering, in order None, Moderate, Strict.
/// </summary>
public enum ProfanityFilterType
{
    None,
    Moderate,
    Strict
}
