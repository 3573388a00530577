/*
 * Gives a probability: a fixed value, a float read from a blackboard under the given key, or 1 for
 * any other type.
 */
using System;

[Serializable]
public class Prob
{
    public ProbType type;
    public float prob;
    public string blackboard;

    public float GetProb(IBlackboard _blackboard = null)
    {
        switch (type)
        {
            case ProbType.Default:
                return prob;
            case ProbType.Blackboard:
                return _blackboard.GetModifiableValue_Float(blackboard);
            default:
                return 1f;
        }
    }
}
