/*
 * Registers the mod's MelonPreferences entries in two categories. The main category holds the
 * master switch, the default and override crew sizes, and the debug flag. The systems category
 * holds one enable toggle and one coefficient K for each system that has a row in the defaults
 * table. Init must run before Get, because Get only indexes the dictionary that Init fills.
 */
using MelonLoader;
using System.Collections.Generic;

namespace CrewScaling
{
    /// <summary>
    /// Holds one system's own on/off entry and its K coefficient; Init creates one for each row of
    /// the defaults table.
    /// </summary>
    public sealed class SystemConfig
    {
        public MelonPreferences_Entry<bool> Enabled;
        public MelonPreferences_Entry<float> K;
    }

    public static class Config
    {
        public static MelonPreferences_Entry<bool> Enabled;
        public static MelonPreferences_Entry<int> DefaultCrewSize;
        public static MelonPreferences_Entry<int> OverrideCrewSize;
        public static MelonPreferences_Entry<bool> DebugLog;

        /// <summary>
        /// Init fills this with exactly one entry per key of defaults, so a ScaledSystem without a
        /// defaults row never gets an entry here.
        /// </summary>
        static readonly Dictionary<ScaledSystem, SystemConfig> systems = new Dictionary<ScaledSystem, SystemConfig>();

        /// <summary>
        /// Default K and help text for each system. K feeds multiplier = 1 + K * (CrewSize - 1);
        /// for example CartelQuota at 0.50 with a crew of 3 gives 1 + 0.5 * 2 = 2.0. The help text
        /// is reused as the description of both of that system's entries.
        /// </summary>
        static readonly Dictionary<ScaledSystem, (float k, string explanation)> defaults =
            new Dictionary<ScaledSystem, (float, string)>
        {
            { ScaledSystem.RankXp,          (0.40f,  "XP required per rank tier") },
            { ScaledSystem.CustomerUnlocks, (0.40f,  "Difficulty of unlocking new customers") },
            { ScaledSystem.CartelInfluence, (0.28f,  "Effort needed to reduce cartel influence in a region (also gates region unlocks)") },
            { ScaledSystem.CartelQuota,     (0.50f,  "Cartel truce weekly product quota") },
            { ScaledSystem.AmbushFrequency, (0.28f,  "How often cartel activities/ambushes happen") },
            { ScaledSystem.AmbushSize,      (0.30f,  "Number of goons per ambush (capped by spawn points and goon pool)") },
            { ScaledSystem.PolicePressure,  (0.25f,  "Police intensity growth, patrol size and pursuit escalation speed") },
            { ScaledSystem.DealVolume,      (0.50f,  "Customer deal opportunities per day") },
            { ScaledSystem.Laundering,      (0.75f,  "Money laundering capacity per business") },
            { ScaledSystem.SupplierLimits,  (0.75f,  "Supplier dead-drop credit limit") },
            { ScaledSystem.Prices,          (0.05f,  "Purchase prices of properties, equipment, seeds, ingredients and vehicles") },
        };

        public static void Init()
        {
            var main = MelonPreferences.CreateCategory("CrewScaling", "Crew Scaling");
            Enabled = main.CreateEntry("Enabled", true,
                "Enabled", "Master switch. When false the mod changes nothing.");
            // The 1-4 range is only described in the text here; the entry itself accepts any int,
            // and readers clamp the value where it is used.
            DefaultCrewSize = main.CreateEntry("DefaultCrewSize", 1,
                "Default crew size",
                "Crew size (1-4) given to any save that doesn't have one yet: new saves and saves from before " +
                "the mod was installed. It is locked into the save the first time the host loads it. 1 = vanilla.");
            // Only values from 1 to 4 act as an override; 0 and anything outside that range leave
            // the save's stored crew size in charge.
            OverrideCrewSize = main.CreateEntry("OverrideCrewSize", 0,
                "Override crew size",
                "0 = off. 1-4 = when the host loads ANY save, overwrite that save's stored crew size with this " +
                "value. Use it to change an existing save, then set it back to 0.");
            DebugLog = main.CreateEntry("DebugLog", false,
                "Debug logging", "Log the base and scaled value whenever a scaled system is evaluated (each distinct value is logged once).");

            var systemsCategory = MelonPreferences.CreateCategory("CrewScaling_Systems", "Crew Scaling - Systems");
            // Entry identifiers come from the enum member name, e.g. "RankXp_Enabled" and
            // "RankXp_K", so renaming a member changes the preference keys it reads and writes.
            foreach (var kv in defaults)
            {
                string name = kv.Key.ToString();
                systems[kv.Key] = new SystemConfig
                {
                    Enabled = systemsCategory.CreateEntry($"{name}_Enabled", true, $"{name} enabled", kv.Value.explanation),
                    K = systemsCategory.CreateEntry($"{name}_K", kv.Value.k,
                        $"{name} coefficient", $"multiplier = 1 + K * (CrewSize - 1). {kv.Value.explanation}"),
                };
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException if Init hasn't run yet or the system has no row in defaults.
        /// </summary>
        public static SystemConfig Get(ScaledSystem system) => systems[system];
    }
}
