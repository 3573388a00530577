/// <summary>
/// Two unit probability kinds: Certain at zero and Prob at one.
/// </summary>
public enum UnitProbType
{
    Certain,
    Prob
}
