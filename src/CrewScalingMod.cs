/*
 * Entry point of the mod. On initialization it sets up logging and config, then installs each
 * system's Harmony patches through ApplySystem, so one system that throws is counted and logged
 * while the others still load. It then reports the Applied/Failed totals. Every frame it hands
 * control to Crew.Update, and a postfix on VariableDatabase.Awake registers the mod's variables on
 * each database instance.
 */
using HarmonyLib;
using Il2CppScheduleOne.Variables;

namespace CrewScaling
{
    public class CrewScalingMod : MelonLoader.MelonMod
    {
        public const string Version = "1.0.0";

        public override void OnInitializeMelon()
        {
            // Must come first, because every Log method dereferences the logger. Config.Init must
            // come before anything reads a Config entry.
            Log.Init(LoggerInstance);
            Config.Init();
            Log.Info("CrewScaling " + Version + " (IL2CPP).");

            var h = HarmonyInstance;

            // ---- Synced state: crew size (Crew), XP-rank thresholds (XpScaling) ----
            Patching.ApplySystem("CrewSize storage", () =>
            {
                // Without this postfix the crew-size and multiplier variables are never created,
                // and the crew size can't be stored in the save.
                Patching.Postfix(h, AccessTools.Method(typeof(VariableDatabase), "Awake"),
                    typeof(CrewScalingMod), nameof(VariableDatabaseAwake_Postfix));
            });

            Patching.ApplySystem("RankXp", () => XpScaling.Apply(h));

            // ---- Cartel ----
            Patching.ApplySystem("CustomerUnlocks", () => CustomerUnlockScaling.Apply(h));
            Patching.ApplySystem("CartelInfluence", () => CartelInfluenceScaling.Apply(h));
            Patching.ApplySystem("CartelQuota", () => CartelQuotaScaling.Apply(h));
            Patching.ApplySystem("Ambush", () => AmbushScaling.Apply(h));

            // ---- Police ----
            Patching.ApplySystem("PolicePressure", () => PoliceScaling.Apply(h));

            // ---- Economy ----
            Patching.ApplySystem("DealVolume", () => DealVolumeScaling.Apply(h));
            Patching.ApplySystem("Laundering/Supplier", () => LaunderingAndSupplierScaling.Apply(h));
            Patching.ApplySystem("Prices", () => PriceScaling.Apply(h));

            // Failed counts both single patches that failed and whole systems whose setup threw.
            if (Patching.Failed == 0)
                Log.Info($"All {Patching.Applied} patches applied.");
            else
                Log.Warn($"{Patching.Applied} patches applied, {Patching.Failed} FAILED - see errors above. The game version may have changed.");
        }

        public override void OnUpdate()
        {
            Crew.Update();
        }

        static void VariableDatabaseAwake_Postfix(VariableDatabase __instance)
        {
            Crew.RegisterVariables(__instance);
        }
    }
}
