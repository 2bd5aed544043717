/*
 * Checks the mod's start-up log and preferences, how a save's crew size is chosen, and how
 * multipliers are computed on the host and read by a client. Every test drives the shared Game
 * helper to load saves and advance polls. Preferences and GameManager.IS_TUTORIAL are shared
 * between tests, so each test that changes them puts them back in a finally block.
 */
using System;
using CrewScaling;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Variables;
using Xunit;

/// <summary>Jobs 1-3: loading the mod, the crew size of a save, and the multipliers on host and client.</summary>
public class CrewTests {
    [Fact]
    public void Load_ReadsPreferencesAndAppliesEveryPatch() {
        Assert.Contains("CrewScaling 1.0.0 (IL2CPP).", Game.StartLog);
        Assert.Contains("All 29 patches applied.", Game.StartLog);
        Assert.DoesNotContain("FAILED", Game.StartLog);
        // Both the 3 and the Laundering K of 1.0 come from the preferences file that Game writes
        // before the mod starts, so these lines check that saved preferences were read.
        Assert.Equal(3, Config.DefaultCrewSize.Value);
        Assert.Equal(1.0f, Config.Get(ScaledSystem.Laundering).K.Value);
        foreach (var system in Enum.GetValues<ScaledSystem>()) {
            Assert.True(Config.Get(system).Enabled.Value);
        }
    }

    [Fact]
    public void CrewSize_NewSaveTakesDefaultAndStoresIt() {
        var log = Game.Load();
        Assert.Contains("Loaded save crew size = 3 (save had no crew size; using DefaultCrewSize).", log);
        Assert.Equal(3, Crew.CrewSize);
        // The chosen size is written back into the save's variables as a float.
        Assert.Equal(3f, Game.Var(Crew.CrewSizeVar));
    }

    [Fact]
    public void CrewSize_OverrideBeatsStoredSizeWhichBeatsDefault() {
        Assert.Contains("Loaded save crew size = 2 (stored in save).", Game.Load(stored: 2));
        Config.OverrideCrewSize.Value = 4;
        try {
            // With an override of 4, the stored 2 is ignored, and the override is also written to
            // the save variable.
            Assert.Contains("Loaded save crew size = 4 (OverrideCrewSize).", Game.Load(stored: 2));
            Assert.Equal(4f, Game.Var(Crew.CrewSizeVar));
        }
        finally {
            Config.OverrideCrewSize.Value = 0;
        }
    }

    [Fact]
    public void CrewSize_OutOfRangeStoredSizeIsClampedAndWrittenBack() {
        Game.Load(stored: 9);
        // A stored 9 comes back as 4, and the clamped value replaces the stored one.
        Assert.Equal(4, Crew.CrewSize);
        Assert.Equal(4f, Game.Var(Crew.CrewSizeVar));
    }

    [Fact]
    public void CrewSize_TutorialPlaysAtOne() {
        GameManager.IS_TUTORIAL = true;
        try {
            Game.Load(stored: 3);
            // The tutorial flag forces a size of 1 even though the save stores 3.
            Assert.Equal(1, Crew.CrewSize);
        }
        finally {
            GameManager.IS_TUTORIAL = false;
        }
    }

    [Fact]
    public void CrewSize_LeavingTheSaveReturnsToOne() {
        Game.Load();
        Assert.Contains("Left game session; crew scaling inactive.", Game.Capture(Game.Leave));
        Assert.Equal(1, Crew.CrewSize);
        Assert.Equal(1f, Crew.Multiplier(ScaledSystem.RankXp));
    }

    [Fact]
    public void Multipliers_HostComputesThemAndClientFollowsTheHost() {
        Game.Load();
        Assert.Equal(1.8f, Crew.Multiplier(ScaledSystem.RankXp), 4);
        // The multiplier is shared as a save variable scaled by 1000, so 1.8 is stored as 1800.
        Assert.Equal(1800f, Game.Var("crewscaling_m_rankxp"));
        var k = Config.Get(ScaledSystem.RankXp).K;
        Game.JoinAsClient();
        // Setting K to 0 on the client leaves the multiplier at 1.8, because the client follows
        // the host's value.
        k.Value = 0f;
        try {
            Assert.Equal(3, Crew.CrewSize);
            Assert.Equal(1.8f, Crew.Multiplier(ScaledSystem.RankXp), 4);
        }
        finally {
            k.Value = 0.4f;
        }
    }

    [Fact]
    public void Multipliers_NegativeKCountsAsZeroAndSwitchesOffGiveOne() {
        Game.Load();
        var rankXp = Config.Get(ScaledSystem.RankXp);
        try {
            rankXp.K.Value = -1f;
            // A K of -1 gives exactly 1.
            Assert.Equal(1f, Crew.Multiplier(ScaledSystem.RankXp));
            rankXp.K.Value = 0.4f;
            rankXp.Enabled.Value = false;
            Assert.Equal(1f, Crew.Multiplier(ScaledSystem.RankXp));
            rankXp.Enabled.Value = true;
            Config.Enabled.Value = false;
            Assert.Equal(1f, Crew.Multiplier(ScaledSystem.RankXp));
        }
        finally {
            rankXp.K.Value = 0.4f;
            rankXp.Enabled.Value = true;
            Config.Enabled.Value = true;
        }
    }

    [Fact]
    public void Multipliers_ClientReadsOneUntilTheHostsValuesArrive() {
        Game.Load();
        Game.JoinAsClient();
        // The fresh database holds only the crew size set next, with no multiplier variables, so
        // the multiplier reads 1.
        new VariableDatabase().Awake();
        NetworkSingleton<VariableDatabase>.Instance.SetVariableValue(Crew.CrewSizeVar, "3", false);
        Game.Poll();
        Assert.Equal(3, Crew.CrewSize);
        Assert.Equal(1f, Crew.Multiplier(ScaledSystem.RankXp));
    }
}
