using UnityEngine;
using Il2CppScheduleOne.Economy;

namespace CrewScaling
{
    /// <summary>
    /// Customer deal opportunities. MinOrdersPerWeek/MaxOrdersPerWeek and MinWeeklySpend/MaxWeeklySpend
    /// on CustomerData are the weekly order and spend targets, so we scale the runtime CustomerData of
    /// each known customer.
    /// </summary>
    internal static class DealVolumeScaling
    {
        const ScaledSystem Sys = ScaledSystem.DealVolume;

        internal static void Apply(HarmonyLib.Harmony h)
        {
        }

        /// <summary>
        /// Keyed by Unity instance ID. It is never cleared, so entries from earlier saves stay and
        /// RestoreAll writes through them while Data is non-null.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<int, Vanilla> vanilla =
            new System.Collections.Generic.Dictionary<int, Vanilla>();
        /// <summary>
        /// The multiplier currently written into the CustomerData, so the 1.0 case can be skipped
        /// once vanilla values are in place.
        /// </summary>
        static float appliedMultiplier = 1f;

        sealed class Vanilla
        {
            public CustomerData Data;
            public float MinSpend, MaxSpend;
            public int MinOrders, MaxOrders;
        }

        /// <summary>
        /// Scales every known customer's weekly order volume and spend target. Runs from Crew.Update, so
        /// it covers newly listed and already-active customers, and re-syncs when the crew size changes.
        /// </summary>
        internal static void Refresh()
        {
            float m = Crew.Multiplier(Sys);
            // Nothing is captured while unscaled, so vanilla values are read before the first
            // change.
            if (m == 1f && appliedMultiplier == 1f) return;

            foreach (var customer in Customers())
            {
                var data = customer != null ? customer.CustomerData : null;
                if (data == null) continue;
                int id = data.GetInstanceID();
                // Vanilla values are captured only once, so repeated refreshes scale from the base
                // and never compound.
                if (!vanilla.TryGetValue(id, out var v))
                {
                    v = new Vanilla
                    {
                        Data = data,
                        MinSpend = data.MinWeeklySpend, MaxSpend = data.MaxWeeklySpend,
                        MinOrders = data.MinOrdersPerWeek, MaxOrders = data.MaxOrdersPerWeek,
                    };
                    vanilla[id] = v;
                }
                Set(v, m);
            }
            if (appliedMultiplier != m && Log.On)
                Log.Scaled(Sys, "customer orders/week and weekly spend multiplier", 1, m);
            appliedMultiplier = m;
        }

        internal static void RestoreAll()
        {
            if (appliedMultiplier == 1f) return;
            foreach (var v in vanilla.Values)
                if (v.Data != null) Set(v, 1f);
            appliedMultiplier = 1f;
        }

        static void Set(Vanilla v, float m)
        {
            var d = v.Data;
            d.MinWeeklySpend = v.MinSpend * m;
            d.MaxWeeklySpend = v.MaxSpend * m;
            // Capped at 7 orders per week. Min 3 and max 5 at x1.5 give 5 and 8, and 8 is capped
            // to 7. At exactly 1.0 the captured values are restored unchanged.
            d.MinOrdersPerWeek = m == 1f ? v.MinOrders : Mathf.Min(7, Mathf.RoundToInt(v.MinOrders * m));
            d.MaxOrdersPerWeek = m == 1f ? v.MaxOrders : Mathf.Min(7, Mathf.RoundToInt(v.MaxOrders * m));
        }

        /// <summary>Unlocked customers first, then locked ones.</summary>
        static System.Collections.Generic.IEnumerable<Customer> Customers()
        {
            foreach (var list in new[] { Customer.UnlockedCustomers, Customer.LockedCustomers })
                if (list != null)
                    for (int i = 0; i < list.Count; i++)
                        yield return list[i];
        }
    }
}
