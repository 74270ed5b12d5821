/// <summary>
/// Enums of display choices; the first member of each is its zero default value.
/// </summary>
public enum AMT2HorizontalStyle
{
    Right,
    Left
}
public enum AMT2TapeMode
{
    UpDownTick,
    BidAsk
}
public enum AMTAttachment
{
    Left,
    Right
}
public enum AMTMode
{
    UpDownTick,
    BidAsk
}
/// <summary>
/// Label detail grows step by step.
/// </summary>
public enum ATPLLabelStyle
{
    None,
    Price,
    PriceDate,
    PriceDateTime
}
public enum ATPLPriceValue
{
    Close,
    Open,
    High,
    Low
}
public enum ATSTitleLocation
{
    None,
    Top,
    Bottom,
    Both
}
