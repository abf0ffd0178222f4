/// <summary>
/// Bullet kinds; BulletPoolManager finds the pool for each one by matching this value.
/// </summary>
public enum BulletType
{
    Standard,
    Piercing,
    Homing,
    Bouncing,
    Sticky,
    Fragile,
}
