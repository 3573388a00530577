/// <summary>
/// Request type with no members of its own, beyond what UIRequest holds.
/// </summary>
public class UIRequest_Samsara : UIRequest
{
}
