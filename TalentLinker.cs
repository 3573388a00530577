/// <summary>
/// Holds the god and supply point totals that TalentControl.Effect raises.
/// </summary>
public class TalentLinker
{
    public int godPoint;
    public int supplyPoint;
}
