/*
 * xUnit facts that each call Game.Load, once with stored: 4, then drive the stub game classes
 * directly and assert the figures the mod must produce. The expected numbers trace the stubs' own
 * formulas through the scaling. Several facts then call Game.JoinAsClient and assert the unscaled
 * result on the same objects. Singletons are read through NetworkSingleton<T>.Instance after
 * Game.Load. The static Customer lists and the customer-unlocks configuration entry persist
 * between tests, so membership is checked with Contains and the entry is put back in a finally
 * block.
 */
using System.Linq;
using CrewScaling;
using Il2CppScheduleOne.Cartel;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.Levelling;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.UI;
using UnityEngine;
using Xunit;

/// <summary>Jobs 4-9: rank XP, customer unlocks, cartel influence, cartel quota, ambush frequency and size.</summary>
public class CartelAndXpTests {
    [Fact]
    public void RankXp_TableScalesInStepsOf25() {
        Game.Load(stored: 4);
        var levels = NetworkSingleton<LevelManager>.Instance;
        // Vanilla 200 and 400 at x2.2 are 440 and 880, kept in 25-steps.
        Assert.Equal(450f, levels.XPToNextTier);
        // 440 / 25 = 17.6 rounds to 18, giving 450; 880 / 25 = 35.2 rounds to 35, giving 875.
        Assert.Equal(450, levels.GetXPForTier(ERank.Street_Rat));
        Assert.Equal(875, levels.GetXPForTier(ERank.Hoodlum));
    }

    [Fact]
    public void RankXp_HostGrantCrossesTiersAndARankOnTheScaledTable() {
        Game.Load(stored: 4);
        var levels = NetworkSingleton<LevelManager>.Instance;
        // Trace on the 450-per-tier table: 100 + 1500 = 1600 XP; tier 4 to 5 leaves 1150, tier 5
        // to 6 leaves 700 and wraps to Hoodlum 1, whose 875 cost stops the loop with 700 held;
        // TotalXP is 1450 + 1500 = 2950.
        levels.SetData(null, ERank.Street_Rat, 4, 100, 1450);
        levels.AddXPLocal(1500);
        Assert.Equal((ERank.Hoodlum, 1, 700, 2950), (levels.Rank, levels.Tier, levels.XP, levels.TotalXP));
        Assert.Equal(1500, NetworkSingleton<DailySummary>.Instance.XPGained);
        // One grant records a single rank-up, from the rank before it to the rank after, even
        // though two tiers were crossed.
        Assert.Equal(new[] { (new FullRank(ERank.Street_Rat, 4), new FullRank(ERank.Hoodlum, 1)) }, levels.RankUps);

        // Kingpin costs 5050 per tier here (the stub's 2300 × 2.2 = 5060, 202.4 steps of 25
        // rounding to 202), and at Kingpin the tier climbs past 5 without wrapping, so two tiers
        // end at 7 with 0 XP.
        levels.SetData(null, ERank.Kingpin, 5, 0, 0);
        levels.AddXPLocal(2 * 5050);
        Assert.Equal((ERank.Kingpin, 7, 0), (levels.Rank, levels.Tier, levels.XP));
    }

    [Fact]
    public void RankXp_TotalXpIsRebuiltWhenTheCrewSizeChangesOnly() {
        Game.Load(stored: 4);
        var levels = NetworkSingleton<LevelManager>.Instance;
        levels.SetData(null, ERank.Hoodlum, 2, 100, 0);
        NetworkSingleton<Il2CppScheduleOne.Variables.VariableDatabase>.Instance.SetVariableValue(Crew.CrewSizeVar, "2", false);
        // 200 × 1.4 = 280 is 11.2 steps of 25, rounded to 11 (275); 400 × 1.4 = 560 is 22.4,
        // rounded to 22 (550).
        Game.Poll();
        // At x1.4: five Street_Rat tiers of 275, one Hoodlum tier of 550, and the 100 XP held.
        Assert.Equal(5 * 275 + 550 + 100, levels.TotalXP);
        // Polling again with the crew size unchanged must leave this hand-set TotalXP of 5 alone.
        levels.SetData(null, ERank.Hoodlum, 2, 100, 5);
        Game.Poll();
        Assert.Equal(5, levels.TotalXP);
    }

    [Fact]
    public void RankXp_ClientRunsTheVanillaGrant() {
        Game.Load(stored: 4);
        Game.JoinAsClient();
        var levels = NetworkSingleton<LevelManager>.Instance;
        // On the client the stub's 200-XP Street_Rat tier applies: from tier 1, 300 crosses one
        // tier and leaves 100, where the scaled 450 would have kept tier 1 with 300.
        levels.AddXPLocal(300);
        Assert.Equal((ERank.Street_Rat, 2, 100), (levels.Rank, levels.Tier, levels.XP));
    }

    [Fact]
    public void CustomerUnlocks_SampleSuccessIsDividedByTheMultiplier() {
        Game.Load();
        var customer = new Customer { SampleAppeal = 0.9f };
        // 0.9 becoming 0.5 is a division by 1.8.
        Assert.Equal(0.5f, customer.GetSampleSuccess(), 4);
        customer.SampleAppeal = 0f;
        Assert.Equal(0f, customer.GetSampleSuccess());
    }

    [Fact]
    public void CustomerUnlocks_ClientSkipsTheSampleXpWhileTheHostGrantsIt() {
        // K 0 keeps the chance at 1, so every sample succeeds.
        var k = Config.Get(ScaledSystem.CustomerUnlocks).K;
        k.Value = 0f;
        try {
            Game.Load();
            var levels = NetworkSingleton<LevelManager>.Instance;
            // With a chance of 1 the stub's roll never returns early, since Random.NextDouble is
            // always below 1.
            new Customer { SampleAppeal = 1f }.SampleConsumed();
            Assert.Equal(Customer.UnlockXP, levels.TotalXP);
            Game.JoinAsClient();
            var customer = new Customer { SampleAppeal = 1f };
            customer.SampleConsumed();
            // The client still unlocks the customer; only the XP is withheld, so TotalXP stays at
            // the host's 20.
            Assert.Contains(customer, Customer.UnlockedCustomers);
            Assert.Equal(Customer.UnlockXP, levels.TotalXP);
        }
        finally {
            k.Value = 0.4f;
        }
    }

    [Fact]
    public void CartelInfluence_ServerDividesReductionsAndClientSkipsTheUnlocksCall() {
        Game.Load();
        var cartel = NetworkSingleton<CartelInfluence>.Instance;
        // -0.156 becoming -0.1 is a division by 1.56; the later +0.3 lands at 0.2, so increases
        // pass through undivided.
        cartel.ChangeInfluence(EMapRegion.Westville, -0.156f);
        Assert.Equal(-0.1f, cartel.Influence[EMapRegion.Westville], 4);
        cartel.ChangeInfluence(EMapRegion.Westville, 0.3f);
        Assert.Equal(0.2f, cartel.Influence[EMapRegion.Westville], 4);

        Game.JoinAsClient();
        new Customer { Region = EMapRegion.Docks }.OnCustomerUnlocked(EUnlockType.DirectApproach, true);
        Assert.False(cartel.Influence.ContainsKey(EMapRegion.Docks));
        // A direct call still divides, because in this one-process stub the server writer runs the
        // server logic at once.
        cartel.ChangeInfluence(EMapRegion.Docks, -0.156f);
        Assert.Equal(-0.1f, cartel.Influence[EMapRegion.Docks], 4);
    }

    [Fact]
    public void CartelQuota_HostRollsFromTheScaledRangeAndRestoresIt() {
        Game.Load();
        // The stub adds 1 because Random.Next excludes its upper bound; 20 to 30 is 10 to 15
        // doubled, and InRange includes both ends.
        var deals = new CartelDealManager { ProductQuantityMin = 10, ProductQuantityMax = 15 };
        deals.StartDeal();
        Assert.InRange(deals.RequestedQuantity, 20, 30);
        // The fields read 10 and 15 again after the roll, so the scaled range does not stay on the
        // deal manager.
        Assert.Equal((10, 15), (deals.ProductQuantityMin, deals.ProductQuantityMax));
        Game.JoinAsClient();
        deals.StartDeal();
        Assert.InRange(deals.RequestedQuantity, 10, 15);
    }

    [Fact]
    public void AmbushFrequency_CooldownsAreDividedButStayAtLeastAnHour() {
        Game.Load();
        // 24 to 15 is a division by 1.6; 1 / 1.6 = 0.625 would fall under an hour, so the result
        // is held at 1.
        Assert.Equal(15, new CartelRegionActivities { CooldownHours = 24 }.GetNewCooldown(EMapRegion.Uptown));
        Assert.Equal(1, new CartelActivities { CooldownHours = 1 }.GetNewCooldown());
    }

    [Fact]
    public void AmbushSize_PointsAreRingedAndGoonsScaleUpToSix() {
        Game.Load();
        var pool = new GoonPool();
        var points = new[] { new Vector3(0f, 0f, 0f), new Vector3(10f, 0f, 0f) };
        new Ambush { GoonPool = pool, GoonCount = 4 }.SpawnAmbush(null, points);
        // GoonPool cycles points with i % Length, so two points alone give at most two distinct
        // positions; six distinct means the pool received at least six points.
        Assert.Equal(6, pool.Spawned.Distinct().Count());

        pool.Spawned.Clear();
        new Ambush { GoonPool = pool, GoonCount = 5 }.SpawnAmbush(null, points);
        Assert.Equal(6, pool.Spawned.Count);

        pool.Spawned.Clear();
        // A direct pool call outside an ambush keeps its count of 4.
        pool.SpawnMultipleGoons(points[0], 4, points);
        Assert.Equal(4, pool.Spawned.Count);
    }
}
