using HarmonyLib;
using Il2CppScheduleOne.Law;
using Il2CppScheduleOne.PlayerScripts;

namespace CrewScaling;

/// <summary>
/// Police pressure scales the daily law intensity increase on the host, the size of foot patrols (at most
/// one extra member) and how quickly an active pursuit escalates.
/// </summary>
internal static class PoliceScaling {
    private const ScaledSystem Sys = ScaledSystem.PolicePressure;

    /// <summary>
    /// Read once on the first scaled DayPass. Later passes scale from this figure, not from the
    /// already scaled field, so the multiplier never compounds.
    /// </summary>
    private static float? vanillaIncrease;

    internal static void Apply(Harmony h) {
        var dayPass = AccessTools.Method(typeof(LawController), nameof(LawController.DayPass));
        Patching.Prefix(h, dayPass, typeof(PoliceScaling), nameof(DayPass_Prefix));
        Patching.Postfix(h, dayPass, typeof(PoliceScaling), nameof(DayPass_Postfix));

        Patching.Prefix(h, AccessTools.Method(typeof(LawManager), nameof(LawManager.StartFootpatrol)),
            typeof(PoliceScaling), nameof(StartFootpatrol_Prefix));

        Patching.Postfix(h, AccessTools.Method(typeof(PlayerCrimeData), "Update"), typeof(PoliceScaling), nameof(CrimeDataUpdate_Postfix));
    }

    /// <summary>
    /// Scales the daily intensity step for the duration of DayPass; the postfix restores the vanilla value.
    /// </summary>
    private static void DayPass_Prefix(LawController __instance) {
        if (!Crew.Active(Sys) || !Crew.IsHost) {
            return;
        }
        vanillaIncrease ??= __instance.IntensityIncreasePerDay;
        __instance.IntensityIncreasePerDay = vanillaIncrease.Value * Crew.Multiplier(Sys);
        Log.Scaled(Sys, "daily law intensity increase", vanillaIncrease.Value, __instance.IntensityIncreasePerDay);
    }

    private static void DayPass_Postfix(LawController __instance) {
        // The vanilla value is restored after every DayPass once it has been captured, so a save
        // never keeps the scaled step.
        if (vanillaIncrease.HasValue) {
            __instance.IntensityIncreasePerDay = vanillaIncrease.Value;
        }
    }

    private static void StartFootpatrol_Prefix(ref int __1) {
        if (!Crew.Active(Sys)) {
            return;
        }
        // At most one extra member. Example: 3 at 1.5 rounds to 5 (4.5 rounds to even), which is
        // capped to 4. A multiplier below 1 can shrink the patrol.
        var scaled = System.Math.Min(UnityEngine.Mathf.RoundToInt(__1 * Crew.Multiplier(Sys)), __1 + 1);
        Log.Scaled(Sys, "foot patrol members", __1, scaled);
        __1 = scaled;
    }

    /// <summary>
    /// While the owning player is in sight during an arresting or non-lethal pursuit, the pursuit duration
    /// advances at the multiplier's rate.
    /// </summary>
    private static void CrimeDataUpdate_Postfix(PlayerCrimeData __instance) {
        // Only the owning machine advances its own player, and only while the player was seen
        // within the last second.
        if (!Crew.Active(Sys) || __instance.Player == null || !__instance.Player.IsOwner || __instance.TimeSinceSighted > 1f) {
            return;
        }
        var level = __instance.CurrentPursuitLevel;
        if (level != PlayerCrimeData.EPursuitLevel.Arresting && level != PlayerCrimeData.EPursuitLevel.NonLethal) {
            return;
        }
        // Vanilla already adds deltaTime, so only the surplus is added. At 1.5 the duration grows
        // 1.5 times as fast. At exactly 1 nothing is added.
        __instance.CurrentPursuitLevelDuration += UnityEngine.Time.deltaTime * (Crew.Multiplier(Sys) - 1f);
    }
}
