using UnityEngine;

/// <summary>
/// Shared constants: cached waits, default forces and damage, the spawner layer mask and the team
/// colours.
/// </summary>
public static class Globals
{
    #region Cached Waits
    // A WaitForSeconds holds only its duration, so one instance can be yielded by any number of
    // coroutines.
    public static readonly WaitForSeconds OneEighthSecWait = new WaitForSeconds(0.125f);
    public static readonly WaitForSeconds OneFourthSecWait = new WaitForSeconds(0.25f);
    public static readonly WaitForSeconds OneHalfSecWait = new WaitForSeconds(0.5f);
    public static readonly WaitForSeconds OneSecWait = new WaitForSeconds(1f);
    public static readonly WaitForSeconds TwoSecWait = new WaitForSeconds(2f);
    #endregion

    #region Damage and Knockback
    public const int DefaultExplosionDamage = 1;
    public const float DefaultExplosionKnockbackForce = 55f;
    /// <summary>
    /// Push given to a player bumped by another player who is not dashing.
    /// </summary>
    public const float DefaultNoDashPlayerKnockbackForce = 30f;
    #endregion

    #region Layers
    /// <summary>
    /// Every layer except the built-in Ignore Raycast layer (2), where spawn region triggers are
    /// moved, so a spawn spot counts as blocked by anything else.
    /// </summary>
    public const int GenericSpawnerLayerMask = ~(1 << 2);
    #endregion

    #region Teams
    /// <summary>
    /// Indexed by team number (PlayerTeam cast to int).
    /// </summary>
    public static readonly Color[] PlayerTeamColors =
    {
        new Color(0.9f, 0.2f, 0.2f),
        new Color(0.2f, 0.45f, 0.95f),
        new Color(0.2f, 0.8f, 0.3f),
    };
    #endregion
}
