/// <summary>
/// The value cast to int indexes the power-up sprite database.
/// </summary>
public enum PowerUpType
{
    SpeedBoost,
    SlowDown,
    InvertControls,
    Grow,
    Shrink,
    BulletTime,
    FlameTrail,
    AttractBullets,
    RepelBullets,
    Sharp,
    HealthBoost,
    Invincibility,
    ChargedDash,
}
