/*
 * Builds the prefab objects the game instantiates: score popup, power-up, flame trail, one bullet
 * per BulletType, achievement slot, ruleset entry and the player. Bouncing, sticky and fragile
 * bullets get a solid collider, a body and a PhysicsBullet linked both ways to its collision
 * events. Other bullets keep a trigger collider and a NonPhysicsBullet linked both ways to its
 * homing helper. The player prefab gets its input and container components before PlayerContent,
 * which configures those same components, and ArenaPrefabs runs last.
 */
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
        // The tag must stay "PowerUp" for that lookup to keep working.
        PowerUpPrefab.tag = "PowerUp"; // bots look power-ups up by tag
        PowerUpPrefab.AddComponent<CircleCollider2D>().isTrigger = true;
        PowerUpPrefab.AddComponent<Rigidbody2D>().gravityScale = 0;
        PowerUpPrefab.AddComponent<PowerUpMovement>();
        Add<PowerUpComponent>(PowerUpPrefab, "_spriteRend", PowerUpPrefab.AddComponent<SpriteRenderer>());

        GameObject flame = Obj("FlameTrail");
        flame.AddComponent<BoxCollider2D>().isTrigger = true;
        flame.AddComponent<ParticleSystem>();
        FlameTrailPrefab = Add<FlameTrailPUPInstance>(flame, "_damageAmount", 1);

        // Every BulletType value gets its own prefab, stored under that type in BulletPrefabs.
        foreach (BulletType type in Enum.GetValues(typeof(BulletType)))
        {
            // Bouncing, sticky and fragile bullets ride a body and react to collisions (PhysicsBulletCollisionEvents).
            bool physics = type == BulletType.Bouncing || type == BulletType.Sticky || type == BulletType.Fragile;
            GameObject bullet = Obj(type + "Bullet");
            var collider = bullet.AddComponent<CircleCollider2D>();
            collider.radius = 0.25f;
            // Physics bullets need a solid collider to bounce or stick. Trigger colliders only
            // report overlaps.
            collider.isTrigger = !physics;
            // OnBecameInvisible reaches the notifier through the renderer beside it.
            GameObject sprite = Obj("Sprite", bullet.transform);
            sprite.AddComponent<VisibilityNotifier>();
            SpriteRenderer renderer = sprite.AddComponent<SpriteRenderer>();
            if (physics)
            {
                Rigidbody2D body = bullet.AddComponent<Rigidbody2D>();
                body.gravityScale = 0;
                // Bounciness 1 with zero friction returns the full speed on each hit.
                if (type == BulletType.Bouncing) collider.sharedMaterial = new PhysicsMaterial2D("Bouncy") { bounciness = 1, friction = 0 };
                var events = bullet.AddComponent<PhysicsBulletCollisionEvents>();
                // The events component exists before the bullet is added, so both references can
                // be set and the bullet can be linked back to it.
                Set(events, "_bullet", Add<PhysicsBullet>(bullet, "_rigidbody", body, "_physicsCollisionEvents", events, "_spriteRenderer", renderer));
            }
            else
            {
                var homing = bullet.AddComponent<NonPhysicsBulletHomingHelper>();
                // The same two-way link as above: the helper is added first, then the bullet
                // points to it, and the helper points back to the bullet.
                Set(homing, "_bullet", Add<NonPhysicsBullet>(bullet, "_homingHelper", homing, "_spriteRenderer", renderer));
            }
            BulletPrefabs[type] = bullet;
        }

        AchievementSlotPrefab = UI("AchievementSlot");
        AchievementSlotPrefab.AddComponent<Image>();
        AchievementSlotPrefab.AddComponent<Button>();
        // One Progress object carries the slider and is also handed over as the progress
        // indicator.
        GameObject progress = UI("Progress", AchievementSlotPrefab.transform);
        Add<AchievementSlotUI>(AchievementSlotPrefab, "achievementIcon", UI("Icon", AchievementSlotPrefab.transform).AddComponent<Image>(),
            "backgroundImage", AchievementSlotPrefab.GetComponent<Image>(), "button", AchievementSlotPrefab.GetComponent<Button>(),
            "progressIndicator", progress, "progressBar", progress.AddComponent<Slider>());

        // Children in the order the selection menu reads them: the label button (its text is the name), edit, delete.
        RulesetEntryPrefab = UI("RulesetEntry");
        Button select = Scenes.Button("Ruleset", RulesetEntryPrefab.transform, null);
        Add<RulesetEntryUI>(RulesetEntryPrefab, "rulesetNameText", select.GetComponentInChildren<TMP_Text>(true), "selectButton", select,
            "editButton", Scenes.Button("Edit", RulesetEntryPrefab.transform, null), "deleteButton", Scenes.Button("Delete", RulesetEntryPrefab.transform, null));

        // PlayerInput and PlayerContainer are added here because PlayerContent reads PlayerInput
        // and sets fields on this container.
        PlayerPrefab = Obj("Player");
        PlayerPrefab.AddComponent<UnityEngine.InputSystem.PlayerInput>();
        PlayerPrefab.AddComponent<PlayerContainer>();
        PlayerContent();
        ArenaPrefabs();
    }

    partial void PlayerContent();
    partial void ArenaPrefabs();
}
