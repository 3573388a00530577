/*
 * Names two skew span modes, with Default as the zero value.
 */
namespace DG.Tweening
{
    public enum TMPSkewSpanMode
    {
        Default,
        AsMaxSkewFactor 
    }
}
