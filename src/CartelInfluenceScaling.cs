/*
 * Divides negative cartel influence changes by the crew multiplier in a prefix on the method that
 * Patching.FindRpcLogic returns for ChangeInfluence. It also blocks the ChangeInfluence call found
 * by Patching.FindServerRpcWriter while a customer unlock runs on an instance that is not host. A
 * flag set in the OnCustomerUnlocked prefix and cleared in its postfix ties that block to the
 * unlock, so other influence calls go through.
 */
using HarmonyLib;
using Il2CppScheduleOne.Cartel;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.Map;

namespace CrewScaling;

/// <summary>
/// Cartel influence reductions are divided by the crew multiplier on the server; increases are left alone.
/// On a client, the influence call made during a customer's initial unlock is skipped.
/// </summary>
internal static class CartelInfluenceScaling {
    private const ScaledSystem Sys = ScaledSystem.CartelInfluence;

    /// <summary>
    /// Set only while OnCustomerUnlocked runs with its second argument true, this instance not host
    /// and the system active; read by ClientChangeInfluence_Prefix.
    /// </summary>
    private static bool suppressClientInfluenceCall;

    internal static void Apply(Harmony h) {
        var type = typeof(CartelInfluence);

        Patching.Prefix(h, Patching.FindRpcLogic(type, nameof(CartelInfluence.ChangeInfluence), new[] { typeof(EMapRegion), typeof(float) }),
            typeof(CartelInfluenceScaling), nameof(ServerChangeInfluence_Prefix));

        Patching.Prefix(h, AccessTools.Method(typeof(Customer), nameof(Customer.OnCustomerUnlocked)),
            typeof(CartelInfluenceScaling), nameof(OnCustomerUnlocked_Prefix));
        Patching.Postfix(h, AccessTools.Method(typeof(Customer), nameof(Customer.OnCustomerUnlocked)),
            typeof(CartelInfluenceScaling), nameof(OnCustomerUnlocked_Postfix));

        Patching.Prefix(h, Patching.FindServerRpcWriter(type, nameof(CartelInfluence.ChangeInfluence), new[] { typeof(EMapRegion), typeof(float) }),
            typeof(CartelInfluenceScaling), nameof(ClientChangeInfluence_Prefix));
    }

    private static void ServerChangeInfluence_Prefix(EMapRegion __0, ref float __1) {
        // Only reductions are scaled. At multiplier 2, a change of -0.1 becomes -0.05, while +0.1
        // and 0 pass unchanged.
        if (!Crew.Active(Sys) || __1 >= 0f) {
            return;
        }
        var scaled = __1 / Crew.Multiplier(Sys);
        // Checking Log.On first means the numbers are only formatted to strings when they will be
        // logged.
        if (Log.On) {
            Log.Scaled(Sys, "influence change in " + __0, __1.ToString("0.####"), scaled.ToString("0.####"));
        }
        __1 = scaled;
    }

    private static void OnCustomerUnlocked_Prefix(bool __1) {
        suppressClientInfluenceCall = __1 && !Crew.IsHost && Crew.Active(Sys);
    }

    private static void OnCustomerUnlocked_Postfix() => suppressClientInfluenceCall = false;

    private static bool ClientChangeInfluence_Prefix(EMapRegion __0, float __1) {
        if (!suppressClientInfluenceCall) {
            return true;
        }
        Log.Scaled(Sys, "duplicate client-side new-customer influence call skipped", __1, 0);
        // A Harmony prefix returning false skips the original method, so this call does not run.
        return false;
    }
}
