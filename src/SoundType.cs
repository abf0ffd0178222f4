namespace Mole.AudioManagement
{
    /// <summary>
    /// Every sound effect the game plays; SoundManager holds one clip for each.
    /// </summary>
    public enum SoundType
    {
        // UI
        UIMoveCursor,
        UIValidSelection,
        UIInvalidSelection,
        UIBackButton,
        Pause,
        Unpause,
        AchievementUnlocked,

        // Round flow
        CountdownBuildup,
        CountdownEnd,
        BellDing,
        CheeringCelebrate,
        WarningAlarm,
        EarnPoints,
        LosePoints,
        Teleport,

        // Player
        Dash,
        WellTimedDash,
        DashFullyCharged_S,
        HitDamage,
        HitDud,
        SmokePuff,
        Swap,
        Heavy,
        Light,

        // Items and world
        GrabItem,
        ItemBuff,
        ItemDebuff,
        KeyPickup,
        SwitchOff,
        SqueezeHit,
        TilePlacement,
        Fiery,

        // Bullets
        ShootLaser,
        HomingLockOn,
        Explosion,
    }
}
