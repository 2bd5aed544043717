/*
 * Scales two economy values. The supplier dead-drop credit limit is scaled in a postfix each time
 * the game computes it, starting from the value the game returns. Launder capacity is a stored
 * field instead, so RefreshLaunderCapacity, polled from Crew.Update, records each business's base
 * value the first time a non-1 multiplier applies and rewrites the field from that base.
 * ResetSession clears the recorded bases when the session ends.
 */
using HarmonyLib;
using UnityEngine;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.Property;

namespace CrewScaling
{
    /// <summary>
    /// Money laundering capacity (per business) and supplier dead-drop credit limits.
    /// Both are derived from vanilla values each time, so scaling never accumulates
    /// across repeated evaluations.
    /// </summary>
    internal static class LaunderingAndSupplierScaling
    {
        internal static void Apply(HarmonyLib.Harmony h)
        {
            // Supplier.GetDeadDropLimit returns the dead-drop credit limit.
            Patching.Postfix(h,
                AccessTools.Method(typeof(Supplier), "GetDeadDropLimit"),
                typeof(LaunderingAndSupplierScaling), nameof(GetDeadDropLimit_Postfix));
        }

        /// <summary>
        /// Leaves the result untouched when the multiplier is 1. For example, a limit of 1000 with
        /// K 0.75 and a crew of 3 becomes 1000 * 2.5 = 2500.
        /// </summary>
        static void GetDeadDropLimit_Postfix(ref float __result)
        {
            if (!Crew.Active(ScaledSystem.SupplierLimits)) return;
            float scaled = __result * Crew.Multiplier(ScaledSystem.SupplierLimits);
            Log.Scaled(ScaledSystem.SupplierLimits, "supplier dead-drop credit", Mathf.RoundToInt(__result), Mathf.RoundToInt(scaled));
            __result = scaled;
        }

        /// <summary>The vanilla Business.LaunderCapacity is captured once per business and rescaled on crew-size change.</summary>
        internal static void RefreshLaunderCapacity()
        {
            float m = Crew.Multiplier(ScaledSystem.Laundering);
            var all = Business.Businesses;
            for (var it = all.GetEnumerator(); it.MoveNext();)
            {
                Business b = it.Current;
                if (b == null) continue;
                int id = b.GetInstanceID();
                // Bases are keyed by Unity instance id and are recorded only once, so later polls
                // always scale from the first captured value rather than from an already scaled
                // one.
                if (!vanillaCapacity.TryGetValue(id, out float baseVal))
                {
                    // A business seen while no scaling applies is skipped without recording it, so
                    // its base is whatever the field holds when a non-1 multiplier first reaches
                    // it.
                    if (m == 1f) continue;
                    baseVal = b.LaunderCapacity;
                    vanillaCapacity[id] = baseVal;
                }
                // Rounds to a whole amount, e.g. a base of 5000 times 1.75 gives 8750. When the
                // multiplier returns to 1, the exact base is written back.
                float want = m == 1f ? baseVal : Mathf.Round(baseVal * m);
                // Writes only when the value differs, so polls after the first one change nothing.
                if (b.LaunderCapacity != want)
                {
                    if (Log.On) Log.Scaled(ScaledSystem.Laundering, "launder capacity " + b.PropertyName, baseVal, want);
                    b.LaunderCapacity = want;
                }
            }
        }

        static readonly System.Collections.Generic.Dictionary<int, float> vanillaCapacity =
            new System.Collections.Generic.Dictionary<int, float>();

        /// <summary>
        /// Crew.Update calls this on leaving a save, so the next session records fresh bases.
        /// </summary>
        internal static void ResetSession()
        {
            vanillaCapacity.Clear();
        }
    }
}
