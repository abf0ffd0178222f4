/*
 * Builds the joined player's prefab content and the lobby's per-player objects. PlayerContent
 * fills a control-icon atlas with blank sprites and makes the shared sprite material. It then
 * builds one character per shape using that material and wraps the characters in a shape-prefabs
 * asset. Finally it gives the player prefab an event system and input wiring, and hands its
 * container the customisation menus and shapes. CustomizationMenus wires three step menus (shape,
 * colour, accessories) to a menu manager and to a preview manager that reads their selectors.
 * LobbyContent reads the sprite material from the same Data, so PlayerContent must have run first.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.U2D;
using UnityEngine.UI;
using static Make;

/// <summary>
/// The joined player's prefab content: its input and event system, its customisation menus and a character per shape.
/// </summary>
public partial class Data
{
    public SpriteAtlas ControlIcons;
    public Material SpriteMaterial;
    public PlayerShapePrefabsSO ShapePrefabs;

    partial void PlayerContent()
    {
        ControlIcons = new SpriteAtlas { name = "ControlIcons" };
        // Four schemes times five actions gives twenty blank sprites, each named scheme_action,
        // for example "xbox_submit".
        foreach (string scheme in new[] { "keyboard", "xbox", "ps", "switch" })
            foreach (string action in new[] { "submit", "cancel", "pause", "right_bumper", "left_stick" })
                ControlIcons.packedSprites.Add(BlankSprite(scheme + "_" + action));
        // This is set before the characters are built, because each character's shape reads it
        // through SharedMaterialManager.
        SpriteMaterial = new Material(Shader.Find("AllIn1SpriteShader"));

        var characters = new PlayerMovement[Shapes.Data.Length];
        // Starting at 1 leaves slot 0 null, so each character still sits at the same index as its
        // shape in Shapes.Data.
        for (int s = 1; s < characters.Length; s++) characters[s] = Character(Shapes.Data[s]);
        ShapePrefabs = Asset<PlayerShapePrefabsSO>("ShapePrefabs", "_playerShapePrefabs", characters);

        // The container reads its event system as child 0; the player's UI module gets the player's own copy of the actions.
        GameObject events = Obj("EventSystem", PlayerPrefab.transform);
        // With playerRoot set, this event system only drives UI under this player's prefab,
        // keeping each player's menus apart.
        events.AddComponent<MultiplayerEventSystem>().playerRoot = PlayerPrefab;
        PlayerInput input = PlayerPrefab.GetComponent<PlayerInput>();
        input.actions = Scenes.Actions();
        input.defaultActionMap = "Player";
        // The module is added to the same EventSystem child, so the input component and that event
        // system share one UI module.
        input.uiInputModule = events.AddComponent<InputSystemUIInputModule>();
        // PlayerPrefab already carries a PlayerContainer, so Add finds that one and only sets its
        // two fields.
        Add<PlayerContainer>(PlayerPrefab, "_playerCustomizationUIPrefab", CustomizationMenus(), "_playerShapePrefabsContainer", ShapePrefabs);
    }

    /// <summary>A character in the child order PlayerMovement and PlayerVisualsHandler read: shape (eyes, hat, sharp, outline), name tag, dash arrow, smoke, flame, flame-trail energy.</summary>
    PlayerMovement Character(ShapeAndSpriteData shape)
    {
        // The character has no parent, and it stays out of any scene until it is wrapped in
        // ShapePrefabs.
        GameObject go = Obj(shape.Name);
        go.tag = "Player";
        go.layer = LayerMask.NameToLayer("Player");
        // Zero gravity keeps the body from falling, so only forces the game applies move it.
        go.AddComponent<Rigidbody2D>().gravityScale = 0;
        go.AddComponent<CircleCollider2D>().radius = 0.5f;
        GameObject body = Obj("Shape", go.transform);
        body.AddComponent<SpriteRenderer>().sprite = shape.Sprite;
        // These four renderers are created in a fixed order under Shape, and that child order is
        // what the readers rely on.
        foreach (string part in new[] { "Eyes", "Hat", "Sharp", "Outline" }) Obj(part, body.transform).AddComponent<SpriteRenderer>();
        Add<SharedMaterialManager>(body, "_baseMaterial", SpriteMaterial);
        GameObject nameTag = Obj("NameTag", go.transform);
        nameTag.AddComponent<TextMeshPro>();
        // Add reuses a MeshRenderer already on the object, or adds one, so the text never ends up
        // with two renderers.
        Add<MeshRenderer>(nameTag);
        nameTag.AddComponent<PlayerNameTag>();
        GameObject arrow = Obj("DashArrow", go.transform);
        arrow.AddComponent<SpriteRenderer>();
        arrow.AddComponent<DashArrowVisualizer>();
        foreach (string fx in new[] { "SmokePuff", "MovingFlame", "FlameTrailEnergy" }) Obj(fx, go.transform).AddComponent<ParticleSystem>();
        go.AddComponent<DashMechanics>();
        go.AddComponent<PlayerHealth>();
        // The MMF_Player is created inline and handed over as the respawn feedback. The
        // PlayerMovement is returned as the prefab reference.
        return Add<PlayerMovement>(go, "_shapeStats", shape.ShapeStats, "_respawnFeedback", go.AddComponent<MoreMountains.Feedbacks.MMF_Player>());
    }

    /// <summary>One player's shape, colour and accessories menus over a preview; child 0 is the panel the container places per player.</summary>
    PlayerCustomizationUIMenuManager CustomizationMenus()
    {
        GameObject root = UI("PlayerCustomizationUI");
        root.AddComponent<Canvas>();
        var manager = root.AddComponent<PlayerCustomizationUIMenuManager>();
        // The panel is created first, making it child 0 of the root, which is the slot the
        // container places per player.
        Transform panel = UI("Panel", root.transform).transform;
        Transform preview = UI("Preview", panel).transform;
        Image Picture(string name, Transform parent) => UI(name, parent).AddComponent<Image>();
        Image shape = Picture("Shape image", preview), faceBackground = Picture("Face set background", preview);
        ShapeStatRankingHelper Stat(string name)
        {
            GameObject stat = UI(name, preview);
            // Enumerable.Range(1, 5) makes five icon children, for "Speed" named "Speed 1" to
            // "Speed 5", passed as one array.
            return Add<ShapeStatRankingHelper>(stat, "_statIconGameObjects", Enumerable.Range(1, 5).Select(i => UI(name + " " + i, stat.transform)).ToArray());
        }
        LeftRightSelectableElement Selector(string name, Transform menu)
        {
            GameObject go = UI(name, menu);
            var element = Add<LeftRightSelectableElement>(go, "_leftArrow", Picture("Left", go.transform), "_rightArrow", Picture("Right", go.transform),
                "_textMesh", Scenes.Text(name + " Text", go.transform));
            // With vertical-only navigation, left and right input is not used to move focus and
            // stays free to change the value.
            element.navigation = new Navigation { mode = Navigation.Mode.Vertical }; // left and right change the value
            return element;
        }
        // Each step builds its menu, then one selector per name, then its confirm button, then the
        // vertical layout. selectorNames must not be empty, or selectors[0] throws.
        MenuController Step(string name, string confirm, UnityAction onConfirm, out LeftRightSelectableElement[] selectors, params string[] selectorNames)
        {
            var menu = Scenes.Menu<MenuController>(name, panel);
            selectors = selectorNames.Select(n => Selector(n, menu.transform)).ToArray();
            Scenes.Button(confirm, menu.transform, onConfirm);
            Scenes.Vertical(menu.transform);
            Set(menu, "_defaultSelectedButton", selectors[0].gameObject);
            return menu;
        }

        // The out array s holds the single "Shape" selector. The colour and accessories steps fill
        // c with one selector, and a with Eyes, Hat and Face set in that order.
        MenuController shapeMenu = Step("Shape menu", "Confirm shape", manager.OnShapeConfirmed, out var s, "Shape");
        GameObject random = UI("Randomize", shapeMenu.transform);
        var randomPrompt = Add<ControlPromptElement>(random, "buttonPromptImage", random.AddComponent<Image>());
        Scenes.Text("Randomize Label", random.transform, "Random");
        MenuController colorMenu = Step("Colour menu", "Confirm colour", manager.OnColorConfirmed, out var c, "Colour");
        MenuController accessoriesMenu = Step("Accessories menu", "Done", manager.OnAccessoriesConfirmed, out var a, "Eyes", "Hat", "Face set");

        // Arguments run left to right, so the four stat rows are created under the preview in the
        // order Speed, Weight, Handling, Charge time. The eyes and hat images go under the shape
        // image, and the face-set image goes under its background.
        var previewManager = Add<PlayerPreviewCustomManager>(preview.gameObject, "_mainShapeImage", shape, "_mainShapeSelectableElement", s[0],
            "_speedStatRankingHelper", Stat("Speed"), "_weightStatRankingHelper", Stat("Weight"), "_handlingStatRankingHelper", Stat("Handling"),
            "_chargeTimeStatRankingHelper", Stat("Charge time"), "_playerShapeDataSO", Shapes,
            "_colorSelectableElement", c[0], "_playerColorDataSO", Colors,
            "_eyesImage", Picture("Eyes image", shape.transform), "_eyesSelectableElement", a[0], "_playerEyesDataArray", EyesPerShape.ToArray(),
            "_hatsImage", Picture("Hat image", shape.transform), "_hatsSelectableElement", a[1], "_playerHatsDataArray", HatsPerShape.ToArray(),
            "_faceSetImage", Picture("Face set image", faceBackground.transform), "_faceSetBackgroundImageToColor", faceBackground,
            "_faceSetSelectableElement", a[2], "_playerFaceSetDataSO", FaceSets, "_masterCharacterFaceCollection", Faces);
        return Set(manager, "_useCustomEventSystem", true, "_shapeMenuController", shapeMenu, "_randomizeButtonPrompt", randomPrompt,
            "_colorMenuController", colorMenu, "_accessoriesMenuController", accessoriesMenu, "_playerPreviewManager", previewManager);
    }
}

/// <summary>The lobby's control prompts per player, its ready region and a team switch below each spawn point.</summary>
public static partial class Scenes
{
    static partial void LobbyContent(Transform lobby, Data data)
    {
        // The join manager is expected on the lobby object itself. It becomes the ready region's
        // UI manager below.
        var join = lobby.GetComponent<PlayerJoinManager>();
        for (int i = 0; i < 4; i++)
        {
            GameObject controls = UI("Controls P" + (i + 1), lobby);
            GameObject prompts = UI("Prompts", controls.transform);
            ControlPromptElement Prompt(string label)
            {
                GameObject go = UI(label, prompts.transform);
                Text(label + " Label", go.transform, label);
                return Add<ControlPromptElement>(go, "buttonPromptImage", go.AddComponent<Image>());
            }
            // _playerNumber is zero-based (0 to 3), while the object names count from P1.
            Add<PlayerControlPromptsManager>(controls, "_playerNumber", i, "_promptsContainer", prompts, "_leftStickPrompt", Prompt("Move"),
                "_submitPrompt", Prompt("Select"), "_cancelPrompt", Prompt("Hold to leave"), "_backButtonFill", UI("Leave fill", prompts.transform).AddComponent<Image>());
        }

        // Shown only while the lobby is open (MainMenuVisualsUpdateHelper).
        GameObject world = Obj("LobbyWorld");
        Add<MainMenuVisualsUpdateHelper>(Obj("MainMenuVisuals"), "_objectsToToggle", new[] { world });
        GameObject ready = Obj("ReadyRegion", world.transform);
        ready.transform.position = new Vector3(0, 4.5f, 0);
        var area = ready.AddComponent<BoxCollider2D>();
        // Centred at y 4.5, a 16 by 4 box spans x -8 to 8 and y 2.5 to 6.5.
        area.size = new Vector2(16, 4);
        area.isTrigger = true;
        ready.AddComponent<SpriteRenderer>();
        Add<SharedMaterialManager>(ready, "_baseMaterial", data.SpriteMaterial);
        Add<ReadyRegion>(ready, "_uiManager", join);
        for (int i = 0; i < 4; i++)
        {
            GameObject teamSwitch = Obj("Team switch P" + (i + 1), world.transform);
            // Spacing of 4 from -6 puts the four switches at x -6, -2, 2 and 6, all at y -5.
            teamSwitch.transform.position = new Vector3(-6 + 4 * i, -5, 0);
            teamSwitch.AddComponent<BoxCollider2D>().isTrigger = true;
            teamSwitch.AddComponent<SpriteRenderer>();
            teamSwitch.AddComponent<Animator>();
            Add<TeamSelectionSwitchHelper>(teamSwitch, "_playerNumber", i);
        }
    }
}
