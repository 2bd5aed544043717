// The host's part, in place of MelonLoader and the game: the loader creates the mod, calls
// OnInitializeMelon once and OnUpdate every frame while Time.unscaledTime advances; the game boots to its
// menu, and when the player loads a save as host its singletons wake and the save counts as loaded.
using CrewScaling;
using Il2CppFishNet;
using Il2CppScheduleOne.Cartel;
using Il2CppScheduleOne.Levelling;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.Variables;
using UnityEngine;

public static class GameHost {
    public const float FrameTime = 1f / 60f;

    public static CrewScalingMod Mod { get; private set; }

    public static void Start() {
        Mod = new CrewScalingMod();
        Mod.OnInitializeMelon();
        new LoadManager().Awake();
    }

    public static void LoadSave() {
        InstanceFinder.IsServer = true;
        new VariableDatabase().Awake();
        new LevelManager().Awake();
        new DailySummary().Awake();
        new CartelInfluence().Awake();
        LoadManager.Instance.IsGameLoaded = true;
    }

    public static void LeaveSave() => LoadManager.Instance.IsGameLoaded = false;

    public static void Frame(float deltaTime) {
        Time.deltaTime = deltaTime;
        Time.unscaledTime += deltaTime;
        Mod.OnUpdate();
    }

    public static void RunFrames(float seconds) {
        for (var end = Time.unscaledTime + seconds; Time.unscaledTime < end;) {
            Frame(FrameTime);
        }
    }
}
