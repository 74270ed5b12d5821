/// <summary>
/// Unit choices: ticks or points for displayed size, points or percent for swing type.
/// </summary>
public enum AZZSizeDisplay
{
    Ticks,
    Points
}
public enum AZZSwingType
{
    Points,
    Percent
}
