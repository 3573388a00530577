/// <summary>
/// Special relationships: Parent is 1, 2 is skipped, Child is 3 and Couple is 4.
/// </summary>
public enum SpecialRelationship
{
    None,
    Parent,
    Child = 3,
    Couple = 4
}
