/*
 * Divides a customer's sample success chance by the crew multiplier in a GetSampleSuccess postfix.
 * On an instance that is not host, in a crew of more than one with the mod enabled, it blocks the
 * AddXP call found by Patching.FindServerRpcWriter while SampleConsumed runs. The
 * inClientSampleRoll flag, set in the SampleConsumed prefix and cleared in its postfix, limits the
 * block to that window.
 */
using HarmonyLib;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.Levelling;

namespace CrewScaling;

/// <summary>
/// The sample success chance of a new customer is divided by the crew multiplier, so customers take longer
/// to unlock.
/// </summary>
internal static class CustomerUnlockScaling {
    private const ScaledSystem Sys = ScaledSystem.CustomerUnlocks;

    private static bool inClientSampleRoll;

    internal static void Apply(Harmony h) {
        Patching.Postfix(h, AccessTools.Method(typeof(Customer), nameof(Customer.GetSampleSuccess)),
            typeof(CustomerUnlockScaling), nameof(GetSampleSuccess_Postfix));

        // On a client in a crew session, XP sent to the server while SampleConsumed runs is skipped.
        Patching.Prefix(h, AccessTools.Method(typeof(Customer), nameof(Customer.SampleConsumed)),
            typeof(CustomerUnlockScaling), nameof(SampleConsumed_Prefix));
        Patching.Postfix(h, AccessTools.Method(typeof(Customer), nameof(Customer.SampleConsumed)),
            typeof(CustomerUnlockScaling), nameof(SampleConsumed_Postfix));
        Patching.Prefix(h, Patching.FindServerRpcWriter(typeof(LevelManager), nameof(LevelManager.AddXP), new[] { typeof(int) }),
            typeof(CustomerUnlockScaling), nameof(ClientAddXP_Prefix));
    }

    private static void SampleConsumed_Prefix() {
        // This test uses CrewSize and Config.Enabled directly instead of Crew.Active(Sys), so the
        // XP block does not go through the CustomerUnlocks check.
        inClientSampleRoll = !Crew.IsHost && Crew.CrewSize > 1 && Config.Enabled.Value;
    }

    private static void SampleConsumed_Postfix() => inClientSampleRoll = false;

    private static bool ClientAddXP_Prefix(int __0) {
        if (!inClientSampleRoll) {
            return true;
        }
        if (Log.On) {
            Log.Scaled(Sys, "duplicate client-side sample XP skipped", __0, 0);
        }
        // Returning false makes Harmony skip the original, so no XP is added through this call.
        return false;
    }

    private static void GetSampleSuccess_Postfix(ref float __result) {
        // Chances of zero or less are left alone. At multiplier 2, a chance of 0.6 becomes 0.3.
        if (!Crew.Active(Sys) || __result <= 0f) {
            return;
        }
        var scaled = __result / Crew.Multiplier(Sys);
        if (Log.On) {
            Log.Scaled(Sys, "sample success chance", __result.ToString("0.###"), scaled.ToString("0.###"));
        }
        __result = scaled;
    }
}
