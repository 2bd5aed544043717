using System.Collections.Generic;
using Il2CppFishNet;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.Variables;
using MelonLoader;
using UnityEngine;

namespace CrewScaling
{
    public static class Crew
    {
        /// <summary>
        /// Starts at 1 (no scaling) and returns to 1 whenever no save is loaded; only Update and
        /// ResolveForLoadedSave change it.
        /// </summary>
        public static int CrewSize { get; private set; } = 1;

        public const string CrewSizeVar = "crewscaling_crewsize";
        public const string XpNormVar = "crewscaling_xpnorm";
        const string MultVarPrefix = "crewscaling_m_";
        /// <summary>
        /// Variable name per system, e.g. "crewscaling_m_rankxp". Host and clients must derive
        /// identical names, so the enum names are part of the network contract.
        /// </summary>
        static string MultVar(ScaledSystem system) => MultVarPrefix + system.ToString().ToLowerInvariant();

        public const int MinCrew = 1;
        public const int MaxCrew = 4;

        static bool resolvedThisSession;
        static float nextPoll;

        /// <summary>True when this instance is the host (server), so it owns the crew size and the multipliers.</summary>
        public static bool IsHost => InstanceFinder.IsServer;

        /// <summary>
        /// The one and only scaling multiplier for a system - host and clients call this same method.
        /// On the host it is computed from local config; on clients it follows the multiplier the host
        /// replicated into the synced Variables. Returns 1.0 whenever scaling doesn't apply.
        /// </summary>
        public static float Multiplier(ScaledSystem system)
        {
            // The master switch is checked locally, so a client with Enabled off sees 1.0 even
            // when the host scales.
            if (CrewSize <= 1 || !Config.Enabled.Value) return 1f;
            if (IsHost) return HostMultiplierMilli(system) / 1000f;
            // Missing or non-positive values, e.g. before the first replication arrives, fall back
            // to 1.0.
            if (!syncedMultiplier.TryGetValue(system, out int milli) || milli <= 0) return 1f;
            return milli / 1000f;
        }

        /// <summary>The host's calculation: 1 + max(0, K) * (CrewSize - 1), for the host's local config.</summary>
        static int HostMultiplierMilli(ScaledSystem system)
        {
            if (CrewSize <= 1) return 1000;
            var sys = Config.Get(system);
            if (!sys.Enabled.Value) return 1000;
            // Stored as thousandths so the value survives the integer rounding in WriteVar. K 0.28
            // at crew 3 gives 1 + 0.28 * 2 = 1.56, stored as 1560; a negative K is treated as 0.
            return Mathf.RoundToInt((1f + Mathf.Max(0f, sys.K.Value) * (CrewSize - 1)) * 1000f);
        }

        // The crew size and every multiplier live in synced Variables, so a client's own config
        // is irrelevant: the host alone decides (in Update/SyncMultipliers each poll).

        /// <summary>True if scaling is currently changing this system.</summary>
        public static bool Active(ScaledSystem system) => Multiplier(system) != 1f;

        /// <summary>
        /// Cached once, because Update walks every system twice per second.
        /// </summary>
        static readonly ScaledSystem[] AllSystems =
            (ScaledSystem[])System.Enum.GetValues(typeof(ScaledSystem));
        /// <summary>Runs at the bottom of VariableDatabase.Awake, alongside the game's own registrations.</summary>
        internal static void RegisterVariables(VariableDatabase db)
        {
            // Crew size and XP normalisation persist with the save; the multipliers do not,
            // because the host recomputes them from config.
            Register(db, CrewSizeVar, true);
            Register(db, XpNormVar, true);
            foreach (var s in AllSystems) Register(db, MultVar(s), false);
        }

        static void Register(VariableDatabase db, string name, bool persistent)
        {
            // Awake can run more than once, and CreateVariable must not be called twice for the
            // same name.
            if (db.VariableDict.ContainsKey(name)) return; // variable already registered
            db.CreateVariable(name, VariableDatabase.EVariableType.Number, "0", persistent,
                EVariableMode.Global, null, EVariableReplicationMode.Networked);
        }

        internal static float ReadVar(string name)
        {
            var db = NetworkSingleton<VariableDatabase>.Instance;
            if (db == null || !db.VariableDict.ContainsKey(name)) return 0f;
            // Unbox assumes the game stores Number variables as a boxed float.
            var boxed = db.VariableDict[name].GetValue();
            return boxed == null ? 0f : boxed.Unbox<float>();
        }

        internal static void WriteVar(string name, float value)
        {
            var db = NetworkSingleton<VariableDatabase>.Instance;
            if (db == null) return;
            // Values are rounded to whole numbers, so anything that needs fractions must be
            // prescaled, as the thousandths multipliers are. Invariant culture keeps the text
            // parseable whatever the locale.
            db.SetVariableValue(name, Mathf.RoundToInt(value).ToString(
                System.Globalization.CultureInfo.InvariantCulture), true);
        }

        /// <summary>Twice per second: resolve the effective crew size when a save finishes loading.</summary>
        internal static void Update()
        {
            if (Time.unscaledTime < nextPoll) return;
            nextPoll = Time.unscaledTime + 0.5f;

            // The tutorial is excluded, so it always plays at crew size 1.
            bool inSave = LoadManager.Instance != null
                          && LoadManager.Instance.IsGameLoaded
                          && !GameManager.IS_TUTORIAL
                          && NetworkSingleton<VariableDatabase>.Instance != null;
            if (!inSave)
            {
                // Leaving a save resets all per-session state, so vanilla values captured for one
                // save never leak into the next.
                if (resolvedThisSession || CrewSize != 1) Log.Info("Left game session; crew scaling inactive.");
                resolvedThisSession = false;
                CrewSize = 1;
                syncedMultiplier.Clear();
                LaunderingAndSupplierScaling.ResetSession();
                PriceScaling.ResetSession();
                DealVolumeScaling.RestoreAll();
                return;
            }

            // Resolves once per loaded save; only the host decides, and clients read whatever the
            // host wrote.
            if (IsHost && !resolvedThisSession)
            {
                resolvedThisSession = true;
                ResolveForLoadedSave();
            }

            int raw = Mathf.RoundToInt(ReadVar(CrewSizeVar));
            if (IsHost && raw != Mathf.Clamp(raw, MinCrew, MaxCrew))
            {
                raw = Mathf.Clamp(raw, MinCrew, MaxCrew);
                WriteVar(CrewSizeVar, raw); // self-correct a hand-edited or out-of-range save
            }
            // After the host's clamp this only matters on clients, where a not-yet-replicated 0
            // means crew size 1.
            int eff = raw >= MinCrew ? Mathf.Min(raw, MaxCrew) : MinCrew; // 0 = corrupt/unknown -> safe fallback
            if (eff != CrewSize)
            {
                CrewSize = eff;
                Log.Info($"Crew size is now {CrewSize} ({(IsHost ? "host" : "received from host")}).");
                // XP normalisation runs only on the host and only when the size actually changes,
                // so it is never repeated every poll.
                if (IsHost) XpScaling.NormalizeTotalXp();
            }

            // Runs after CrewSize is settled, so the multipliers written this poll match the new
            // size.
            SyncMultipliers();

            // Systems that change STATE (not just a rate) re-sync every poll: the launder-capacity maxima,
            // the arranged-prices multiplier, and the customers' weekly orders/spend. On the host these
            // recompute only when their multiplier changes (cheap selective writes); on clients they follow
            // the host's synced multipliers.
            try
            {
                LaunderingAndSupplierScaling.RefreshLaunderCapacity();
                PriceScaling.RefreshFieldPrices();
                DealVolumeScaling.Refresh();
            }
            catch (System.Exception e)
            {
                // Logged once per run to avoid flooding the log twice a second; later failures are
                // silent.
                if (!fieldRefreshErrorLogged) Log.Error("Refreshing scaled world values failed: " + e);
                fieldRefreshErrorLogged = true;
            }
        }

        static bool fieldRefreshErrorLogged;

        /// <summary>
        /// Host only: writes each multiplier into its synced Variable when it changes (replicates to all
        /// clients); non-hosts read theirs into a cache for Multiplier().
        /// </summary>
        static readonly Dictionary<ScaledSystem, int> syncedMultiplier = new Dictionary<ScaledSystem, int>();

        static void SyncMultipliers()
        {
            foreach (var s in AllSystems)
            {
                if (IsHost)
                {
                    int v = HostMultiplierMilli(s);
                    // Writes only when the value differs, so unchanged values cause no network
                    // traffic.
                    if (Mathf.RoundToInt(ReadVar(MultVar(s))) != v) WriteVar(MultVar(s), v);
                }
                else
                {
                    syncedMultiplier[s] = Mathf.RoundToInt(ReadVar(MultVar(s)));
                }
            }
        }

        static void ResolveForLoadedSave()
        {
            int raw = Mathf.RoundToInt(ReadVar(CrewSizeVar));
            int resolved;
            string source;
            int over = Config.OverrideCrewSize.Value;
            // The override wins even over a stored value, and it is written back into the save
            // below, so it persists after being set back to 0.
            if (over >= MinCrew && over <= MaxCrew)
            {
                resolved = over;
                source = "OverrideCrewSize";
            }
            else if (raw >= MinCrew)
            {
                resolved = Mathf.Min(raw, MaxCrew);
                source = "stored in save";
            }
            else
            {
                resolved = Mathf.Clamp(Config.DefaultCrewSize.Value, MinCrew, MaxCrew);
                source = "save had no crew size; using DefaultCrewSize";
            }

            // Without the variable the size cannot be stored; CrewSize stays at 1, but
            // resolvedThisSession is already set, so this is not retried until the save is left.
            if (!NetworkSingleton<VariableDatabase>.Instance.VariableDict.ContainsKey(CrewSizeVar))
            {
                Log.Error("Crew size variable is missing - crew size can't be stored in this save, so scaling is OFF. Please report this.");
                return;
            }
            if (resolved != raw) WriteVar(CrewSizeVar, resolved);
            Log.Info($"Loaded save crew size = {resolved} ({source}).");
            CrewSize = resolved;
            XpScaling.NormalizeTotalXp();
        }
    }
}
