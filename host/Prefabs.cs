using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Make;

/// <summary>The prefabs the game instantiates, made as assets (never live in a scene).</summary>
public partial class Data
{
    partial void Prefabs()
    {
        ScorePopupPrefab = Obj("ScorePopup");
        ScorePopupPrefab.AddComponent<TextMeshPro>();
        ScorePopupPrefab.AddComponent<ScorePopup>();

        PowerUpPrefab = Obj("PowerUp");
        PowerUpPrefab.AddComponent<CircleCollider2D>().isTrigger = true;
        PowerUpPrefab.AddComponent<Rigidbody2D>().gravityScale = 0;
        PowerUpPrefab.AddComponent<PowerUpMovement>();
        Add<PowerUpComponent>(PowerUpPrefab, "_spriteRend", PowerUpPrefab.AddComponent<SpriteRenderer>());

        GameObject flame = Obj("FlameTrail");
        flame.AddComponent<BoxCollider2D>().isTrigger = true;
        flame.AddComponent<ParticleSystem>();
        FlameTrailPrefab = Add<FlameTrailPUPInstance>(flame, "_damageAmount", 1);

        foreach (BulletType type in Enum.GetValues(typeof(BulletType)))
        {
            GameObject bullet = Obj(type + "Bullet");
            bullet.AddComponent<CircleCollider2D>().radius = 0.25f;
            bullet.GetComponent<CircleCollider2D>().isTrigger = true;
            Obj("Visibility", bullet.transform).AddComponent<VisibilityNotifier>();
            var homing = bullet.AddComponent<NonPhysicsBulletHomingHelper>();
            Add<NonPhysicsBullet>(bullet, "_homingHelper", homing, "_spriteRenderer", bullet.AddComponent<SpriteRenderer>(), "_damageAmount", 1,
                "_canApplyKnockback", true, "_knockbackForce", 10f);
            BulletPrefabs[type] = bullet;
        }

        AchievementSlotPrefab = UI("AchievementSlot");
        AchievementSlotPrefab.AddComponent<Image>();
        AchievementSlotPrefab.AddComponent<Button>();
        GameObject progress = UI("Progress", AchievementSlotPrefab.transform);
        Add<AchievementSlotUI>(AchievementSlotPrefab, "achievementIcon", UI("Icon", AchievementSlotPrefab.transform).AddComponent<Image>(),
            "backgroundImage", AchievementSlotPrefab.GetComponent<Image>(), "button", AchievementSlotPrefab.GetComponent<Button>(),
            "progressIndicator", progress, "progressBar", progress.AddComponent<Slider>());

        RulesetEntryPrefab = UI("RulesetEntry");
        Add<RulesetEntryUI>(RulesetEntryPrefab, "rulesetNameText", Scenes.Text("Ruleset name", RulesetEntryPrefab.transform),
            "selectButton", Scenes.Button("Select", RulesetEntryPrefab.transform, null), "editButton", Scenes.Button("Edit", RulesetEntryPrefab.transform, null),
            "deleteButton", Scenes.Button("Delete", RulesetEntryPrefab.transform, null));

        PlayerPrefab = Obj("Player");
        PlayerPrefab.AddComponent<UnityEngine.InputSystem.PlayerInput>();
        PlayerPrefab.AddComponent<PlayerContainer>();
        PlayerContent();
    }

    partial void PlayerContent();
}
