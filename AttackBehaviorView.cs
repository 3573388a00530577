/// <summary>
/// Attack is zero and is the view used when there is no attack data.
/// </summary>
public enum AttackBehaviorView
{
    Attack,
    ShootArrow,
    ShootBullet
}
