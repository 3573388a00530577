/// <summary>
/// Numbering starts at 1, so an occupation with no request lets every faith pass.
/// </summary>
public enum FaithRequest
{
    SameFaith = 1,
    NotFaithOrSameFaith
}
