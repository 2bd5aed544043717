using System;
using System.IO;
using CrewScaling;
using Il2CppFishNet;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.Variables;
using MelonLoader;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the mod once per test process as the example does, with a saved preferences file, and plays
/// the host's part: saves loaded as host or joined as a client, and the frames between.
/// </summary>
internal static class Game {
    /// <summary>What the mod logged while the loader initialised it.</summary>
    public static readonly string StartLog;

    static Game() {
        Directory.CreateDirectory("UserData");
        File.WriteAllText(MelonPreferences.FilePath, "[CrewScaling]\nDefaultCrewSize = 3\n\n[CrewScaling_Systems]\nLaundering_K = 1.0\n");
        StartLog = Capture(GameHost.Start);
    }

    public static string Capture(Action action) {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try {
            action();
        }
        finally {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>Half a second of game time, so the mod polls once.</summary>
    public static void Poll() => GameHost.Frame(0.5f);

    /// <summary>Leaves the save, and the mod sees it at its next poll.</summary>
    public static void Leave() {
        GameHost.LeaveSave();
        Poll();
    }

    /// <summary>Leaves the current save and loads another as host; stored is the crew size the save holds.</summary>
    public static string Load(int? stored = null) => Capture(() => {
        Leave();
        GameHost.LoadSave();
        if (stored != null) {
            NetworkSingleton<VariableDatabase>.Instance.SetVariableValue(Crew.CrewSizeVar, stored.ToString(), false);
        }
        Poll();
    });

    /// <summary>Leaves the save and joins the same session as a client, which reads the host's variables.</summary>
    public static void JoinAsClient() {
        Leave();
        InstanceFinder.IsServer = false;
        LoadManager.Instance.IsGameLoaded = true;
        Poll();
    }

    public static float Var(string name) => NetworkSingleton<VariableDatabase>.Instance.VariableDict[name].GetValue().Unbox<float>();
}
