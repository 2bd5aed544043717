using System.Reflection;
using HarmonyLib;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Levelling;
using Il2CppScheduleOne.UI;

namespace CrewScaling;

/// <summary>
/// Rank XP requirements scale with the crew: the per-tier threshold reported by the game, and the host's
/// local XP grant, which applies the scaled threshold when advancing tiers and ranks.
/// </summary>
internal static class XpScaling {
    private const ScaledSystem Sys = ScaledSystem.RankXp;

    /// <summary>
    /// Vanilla XPToNextTier: round(lerp(200, 2500, rank/count) / 25) * 25.
    /// </summary>
    private static int rankCount;

    private static PropertyInfo pXP, pTotalXP, pRank, pTier;
    private static MethodInfo mIncreaseTierNetworked;

    internal static void Apply(Harmony h) {
        var type = typeof(LevelManager);
        rankCount = System.Enum.GetValues(typeof(ERank)).Length;
        pXP = AccessTools.Property(type, nameof(LevelManager.XP));
        pTotalXP = AccessTools.Property(type, nameof(LevelManager.TotalXP));
        pRank = AccessTools.Property(type, nameof(LevelManager.Rank));
        pTier = AccessTools.Property(type, nameof(LevelManager.Tier));
        // Fails at patch time if the private method is missing, instead of failing part-way
        // through a later grant.
        mIncreaseTierNetworked = Patching.Require(AccessTools.Method(type, "IncreaseTierNetworked"), "LevelManager.IncreaseTierNetworked");

        Patching.Prefix(h, Patching.FindRpcLogic(type, nameof(LevelManager.AddXPLocal), System.Type.EmptyTypes),
            typeof(XpScaling), nameof(AddXPLocal_Prefix));
        Patching.Postfix(h, AccessTools.PropertyGetter(type, nameof(LevelManager.XPToNextTier)),
            typeof(XpScaling), nameof(XPToNextTier_Postfix));
        Patching.Postfix(h, AccessTools.Method(type, nameof(LevelManager.GetXPForTier), new[] { typeof(ERank) }),
            typeof(XpScaling), nameof(GetXPForTier_Postfix));
    }

    internal static int VanillaXpForTier(ERank rank)
        => UnityEngine.Mathf.RoundToInt(UnityEngine.Mathf.Round(UnityEngine.Mathf.Lerp(200f, 2500f, (int)rank / (float)rankCount) / 25f) * 25f);

    /// <summary>
    /// The per-tier XP requirement under the current multiplier, rounded to the game's own 25-step so the HUD
    /// fraction stays clean.
    /// </summary>
    internal static int ScaledXpForTier(ERank rank) {
        var vanilla = VanillaXpForTier(rank);
        var m = Crew.Multiplier(Sys);
        if (m == 1f) {
            return vanilla;
        }
        // Rounded to a multiple of 25 with a floor of 25, so a very small multiplier never gives
        // zero and the tier loop below always ends. Example: 1275 at 1.5 gives 1912.5, which
        // becomes 1900.
        var scaled = System.Math.Max(25, UnityEngine.Mathf.RoundToInt(vanilla * m / 25f) * 25);
        if (Log.On) {
            Log.Scaled(Sys, "XP per tier @" + rank, vanilla, scaled);
        }
        return scaled;
    }

    /// <summary>
    /// Total XP at the start of a given tier under the current table.
    /// </summary>
    private static int TotalXpAtStartOf(ERank rank, int tier) {
        var total = 0;
        for (var r = ERank.Street_Rat; r < rank; r++) {
            // Each earlier rank contributes five full tiers.
            total += ScaledXpForTier(r) * 5;
        }
        return total + ScaledXpForTier(rank) * System.Math.Max(0, tier - 1);
    }

    private static void XPToNextTier_Postfix(LevelManager __instance, ref float __result) {
        if (Crew.Active(Sys)) {
            __result = ScaledXpForTier(__instance.Rank);
        }
    }

    private static void GetXPForTier_Postfix(ERank __0, ref int __result) {
        if (Crew.Active(Sys)) {
            __result = ScaledXpForTier(__0);
        }
    }

    /// <summary>
    /// Vanilla AddXPLocal body with the threshold and Tier write scaled.
    /// </summary>
    private static bool AddXPLocal_Prefix(LevelManager __instance, int __0) {
        if (!Crew.Active(Sys) || !Crew.IsHost) {
            return true;
        }
        var grantStarted = false;
        try {
            var lm = __instance;
            var xp = __0;
            // Set to true just before the first state change. If the code throws after this point,
            // vanilla is not run as well.
            grantStarted = true;
            NetworkSingleton<DailySummary>.Instance.AddXP(xp);
            pXP.SetValue(lm, lm.XP + xp);
            pTotalXP.SetValue(lm, lm.TotalXP + xp);
            lm.HasChanged = true;

            var oldRank = lm.GetFullRank();
            var rankChanged = false;
            // One large grant can cross several tiers and ranks. Kingpin keeps gaining tiers past
            // 5 instead of wrapping.
            while (lm.XP >= ScaledXpForTier(lm.Rank)) {
                pXP.SetValue(lm, lm.XP - ScaledXpForTier(lm.Rank));
                var tier = lm.Tier + 1;
                if (tier > 5 && lm.Rank != ERank.Kingpin) {
                    tier = 1;
                    pRank.SetValue(lm, lm.Rank + 1);
                }
                pTier.SetValue(lm, tier);
                rankChanged = true;
            }

            lm.SetData(null, lm.Rank, lm.Tier, lm.XP, lm.TotalXP);
            if (rankChanged) {
                var newRank = lm.GetFullRank();
                Log.Scaled(Sys, "rank up", oldRank, newRank);
                mIncreaseTierNetworked.Invoke(lm, new object[] { oldRank, newRank });
            }
            return false; // Vanilla body is a complete replacement; re-running it would grant XP twice.
        }
        catch (System.Exception e) {
            // Once the grant has started, running vanilla as well could apply part of it twice.
            Log.Error($"XP scaling failed{(grantStarted ? " part-way through a grant" : ", using vanilla for this grant")}: {e}");
            return !grantStarted;
        }
    }

    /// <summary>
    /// When the XP multiplier differs from the one last applied, TotalXP is rebuilt from rank, tier and XP
    /// under the current table, and the current multiplier is stored.
    /// </summary>
    internal static void NormalizeTotalXp() {
        if (!Crew.IsHost) {
            return;
        }
        var lm = NetworkSingleton<LevelManager>.Instance;
        if (lm == null) {
            return;
        }
        var m = Crew.Multiplier(Sys);
        var readV = Crew.ReadVar(Crew.XpNormVar);
        // The stored value is the multiplier times 1000. Values of 100 or more are decoded.
        // Smaller positive values are taken as they stand, and zero or less means 1.
        var lastNormalized = readV <= 0f ? 1f : readV >= 100f ? readV / 1000f : readV;
        if (UnityEngine.Mathf.Abs(m - lastNormalized) < 0.0001f) {
            return;
        }
        // Rank, tier and XP are kept, and only TotalXP is brought into line with the table the
        // current multiplier gives.
        var expected = TotalXpAtStartOf(lm.Rank, lm.Tier) + lm.XP;
        if (expected != lm.TotalXP) {
            Log.Info($"Rank XP table changed (x{lastNormalized:0.###} -> x{m:0.###}); TotalXP {lm.TotalXP} -> {expected}. Rank {lm.GetFullRank()} kept.");
            lm.SetData(null, lm.Rank, lm.Tier, lm.XP, expected);
            lm.HasChanged = true;
        }
        // Stored even when TotalXP already matched, so the check is skipped until the multiplier
        // changes again.
        Crew.WriteVar(Crew.XpNormVar, m * 1000f);
    }
}
