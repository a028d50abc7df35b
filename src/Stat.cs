/// <summary>
/// Enum declared with no members, so a Stat value can only be the default zero or a cast integer.
/// </summary>
public enum Stat
{
}
