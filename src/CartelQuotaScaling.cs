using HarmonyLib;
using UnityEngine;
using Il2CppScheduleOne.Cartel;

namespace CrewScaling
{
    /// <summary>
    /// Cartel truce weekly product quota. StartDeal rolls the quantity from the fields
    /// ProductQuantityMin/ProductQuantityMax, so the range is rescaled before StartDeal runs
    /// and the vanilla range is restored afterwards.
    /// </summary>
    internal static class CartelQuotaScaling
    {
        const ScaledSystem Sys = ScaledSystem.CartelQuota;

        /// <summary>
        /// Captured at the first scaled StartDeal and kept for the rest of the run; the postfix
        /// restores it after every deal, so scaling never compounds.
        /// </summary>
        static (int min, int max)? vanilla;

        internal static void Apply(HarmonyLib.Harmony h)
        {
            var startDeal = AccessTools.Method(typeof(CartelDealManager), nameof(CartelDealManager.StartDeal));
            Patching.Prefix(h, startDeal, typeof(CartelQuotaScaling), nameof(StartDeal_Prefix));
            Patching.Postfix(h, startDeal, typeof(CartelQuotaScaling), nameof(StartDeal_Postfix));
        }

        /// <summary>Host only: only the host runs the truce machinery.</summary>
        static void StartDeal_Prefix(CartelDealManager __instance)
        {
            // Clients never scale; the host's rolled quantity is what counts.
            if (!Crew.Active(Sys) || !Crew.IsHost) return;
            vanilla ??= (__instance.ProductQuantityMin, __instance.ProductQuantityMax);
            float m = Crew.Multiplier(Sys);
            // A range of 10-20 at crew 2 with K 0.5 becomes 15-30.
            __instance.ProductQuantityMin = Mathf.RoundToInt(vanilla.Value.min * m);
            __instance.ProductQuantityMax = Mathf.RoundToInt(vanilla.Value.max * m);
            Log.Scaled(Sys, "quota range", $"{vanilla.Value.min}-{vanilla.Value.max}",
                $"{__instance.ProductQuantityMin}-{__instance.ProductQuantityMax}");
        }

        static void StartDeal_Postfix(CartelDealManager __instance)
        {
            // Restored even when scaling is now off, so a size drop to 1 cannot leave a scaled
            // range behind.
            if (vanilla == null) return;
            __instance.ProductQuantityMin = vanilla.Value.min;
            __instance.ProductQuantityMax = vanilla.Value.max;
        }
    }
}
