/// <summary>
/// Two-way direction option; Right is listed first, so it is the zero default.
/// </summary>
public enum AIBDirection
{
    Right,
    Left
}
