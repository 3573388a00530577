/// <summary>
/// Trade stages 0 to 7, from None through Ready, buying, travel and selling to Back.
/// </summary>
public enum TradeStage
{
    None = 0,
    Ready = 1,
    Source_Buy = 2,
    Go = 3,
    Target_Sell = 4,
    Target_Buy = 5,
    Back = 6,
    Source_Sell = 7
}
