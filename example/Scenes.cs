using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's two kinds of scene, "Menu" and "Level_N", built as their scene files would hold them:
/// the game's classes with only what their code looks up. Engine references left unset get the
/// stand-in's blank placeholders.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Host.RegisterScene("Menu", BuildMenu);
        // Levels numbered 0 or below get no scene, and every registered name shares BuildLevel.
        foreach (Level level in LevelManager.Levels.Where(l => l.Number > 0))
        {
            Host.RegisterScene("Level_" + level.Number, BuildLevel);
        }
    }

    /// <summary>
    /// The position is the world position with z always 0, and with no parent the object is a scene
    /// root.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }

    /// <summary>Sets serialized fields, public or not, as the scene file would.</summary>
    static void Set(object target, params object[] namesAndValues)
    {
        // Arguments come in name, value pairs. An odd count throws at i + 1, and a name with no
        // such field makes GetField return null, so SetValue throws.
        for (int i = 0; i < namesAndValues.Length; i += 2)
        {
            target.GetType().GetField((string)namesAndValues[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SetValue(target, namesAndValues[i + 1]);
        }
    }

    static FMODUnity.StudioEventEmitter Emitter(GameObject go, string eventPath, params string[] parameters)
    {
        FMODUnity.StudioEventEmitter emitter = go.AddComponent<FMODUnity.StudioEventEmitter>();
        emitter.Event = eventPath;
        // Each ParamRef gets only a name, and its Value stays 0.
        emitter.Params = parameters.Select(p => new FMODUnity.ParamRef { Name = p }).ToArray();
        return emitter;
    }

    /// <summary>The main camera, the screen fader and the music manager with its emitters: index 0 the menu, then one per world.</summary>
    static Camera BuildCommon(out Transform canvas)
    {
        GameObject cameraObject = Make("Main Camera");
        cameraObject.tag = "MainCamera";
        // At z = -10 the scene's z = 0 plane lies 10 units ahead. With the stub's 60 degree field
        // of view, that gives a viewport half height of 10 × tan 30° ≈ 5.77 units.
        cameraObject.transform.position = new Vector3(0, 0, -10);
        Camera camera = cameraObject.AddComponent<Camera>();

        canvas = Make("Canvas").transform;
        GameObject fader = Make("ScreenFader", canvas);
        fader.AddComponent<Image>();
        fader.AddComponent<ScreenFader>();

        GameObject music = Make("MusicManager");
        // Index 0 is the menu track with Fade and Volume. Worlds 1 to 4 follow at indexes 1 to 4,
        // matching the values of Music.
        List<FMODUnity.StudioEventEmitter> emitters = new List<FMODUnity.StudioEventEmitter> { Emitter(Make("Music_Menu", music.transform), "event:/Music/Menu", "Fade", "Volume") };
        for (int world = 1; world <= 4; world++)
        {
            emitters.Add(Emitter(Make("Music_World" + world, music.transform), "event:/Music/World" + world, "Volume"));
        }
        Set(music.AddComponent<MusicManager>(), "MusicEmitters", emitters);
        return camera;
    }

    static void BuildMenu()
    {
        Transform canvas;
        Camera camera = BuildCommon(out canvas);
        // The order fixes the indexes used below: 0 main menu, 1 level select, 2 settings, 3
        // purchase, 4 lock overlay.
        RectTransform[] panels = new[] { "MainMenuPanel", "LevelSelectPanel", "SettingsPanel", "PurchasePanel", "LockOverlayPanel" }
            .Select(n => Make(n, canvas).AddComponent<RectTransform>()).ToArray();
        foreach (RectTransform panel in panels)
        {
            panel.sizeDelta = new Vector2(1280, 720);
        }

        ToggleGroup levelToggles = panels[1].gameObject.AddComponent<ToggleGroup>();
        GameObject[] worldPanels = new GameObject[4];
        for (int world = 1; world <= 4; world++)
        {
            worldPanels[world - 1] = Make("WorldPanel_" + world, panels[1].transform);
            for (int i = 1; i <= 10; i++)
            {
                // Numbers run on through the worlds: world 2 with i = 3 gives (2 - 1) × 10 + 3 =
                // 13. The four worlds hold levels 1 to 40, all in one toggle group.
                GameObject button = Make("LevelButton_" + ((world - 1) * 10 + i), worldPanels[world - 1].transform);
                button.AddComponent<Toggle>().group = levelToggles;
                button.AddComponent<LevelButton>().LevelSceneIndex = (world - 1) * 10 + i;
            }
        }

        GameObject goal = Make("TransitionEffectLevelGoal");
        Emitter(goal, "event:/SE/Wormhole", "Parameter 1", "End", "Volume");
        LevelGoal transitionGoal = goal.AddComponent<LevelGoal>();
        Make("RagdollMenu").AddComponent<RagdollMenu>();

        // MaxWorld 4 matches the four world panels made above.
        Set(Make("MenuManager").AddComponent<MenuManager>(),
            "MainMenuPanel", panels[0], "LevelSelectPanel", panels[1], "SettingsPanel", panels[2],
            "PurchasePanel", panels[3], "LockOverlayPanel", panels[4], "LevelToggleGroup", levelToggles,
            "WorldPanel_1", worldPanels[0], "WorldPanel_2", worldPanels[1], "WorldPanel_3", worldPanels[2],
            "WorldPanel_4", worldPanels[3], "MaxWorld", 4, "TransitionEffectLevelGoal", transitionGoal,
            "MenuCamera", camera);
    }

    public static void BuildLevel()
    {
        Transform canvas;
        Camera camera = BuildCommon(out canvas);
        camera.gameObject.AddComponent<PlayerCamera>();

        // A box 40 wide and 1 high centred at y = -0.5 spans x from -20 to 20, with its top at y =
        // 0.
        Make("Floor", null, 0, -0.5f).AddComponent<BoxCollider>().size = new Vector3(40, 1, 1);
        Make("PlayerSpawn", null, 0, 3).AddComponent<PlayerSpawn>().SpawnOffset = new Vector3(0, 0.5f, 0);

        GameObject root = Make("PlayerRoot");
        GameObject ragdollObject = Make("Ragdoll", root.transform);
        ragdollObject.AddComponent<Rigidbody>();
        PlayerRagdoll ragdoll = ragdollObject.AddComponent<PlayerRagdoll>();
        ragdoll.Chest = Make("Chest", ragdollObject.transform);
        ragdoll.Chest.AddComponent<Rigidbody>();

        GameObject body = Make("Player", root.transform);
        Rigidbody bodyRigidbody = body.AddComponent<Rigidbody>();
        body.AddComponent<AudioSource>();
        body.AddComponent<Collider>();
        Emitter(body, "event:/Voice/Player", "Reset", "VoiceType", "Volume");
        CollisionChecker groundChecker = Make("GroundChecker", body.transform).AddComponent<CollisionChecker>();
        Set(body.AddComponent<Player>(), "Ragdoll", ragdoll, "CenterRigidBody", bodyRigidbody, "GroundChecker", groundChecker);

        GameObject goal = Make("LevelGoal", null, 10, 0.5f);
        Emitter(goal, "event:/SE/Wormhole", "Parameter 1", "End", "Volume");
        goal.AddComponent<LevelGoal>();

        GameObject token = Make("HiddenToken", null, 5, 2);
        token.AddComponent<AudioSource>();
        token.AddComponent<HiddenToken>();

        GameObject manager = Make("GameManager", canvas);
        manager.AddComponent<AudioSource>();
        manager.AddComponent<GameManager>();

        GameObject crate = Make("Crate", null, 3, 0.5f);
        // This crate is marked only by its tag, while the door below carries the LevelResettable
        // component.
        crate.tag = "LevelResettable";
        crate.AddComponent<Rigidbody>();
        Make("Door", null, 7, 1).AddComponent<LevelResettable>();
        // With the default GridSize 0.5, one Update would move it to (2, 0.5, 0): 2.2 / 0.5 = 4.4
        // rounds to 4, and 0.4 / 0.5 = 0.8 rounds to 1.
        Make("SnappedBlock", null, 2.2f, 0.4f).AddComponent<EditModeSnap>();
    }
}
