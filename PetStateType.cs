/// <summary>
/// Hold_Unit is the one state named in code.
/// </summary>
public enum PetStateType
{
    Hold_Unit
}
