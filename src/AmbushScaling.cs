using HarmonyLib;
using Il2CppScheduleOne.Cartel;
using Il2CppScheduleOne.Map;

namespace CrewScaling;

/// <summary>
/// Cartel ambushes scale with the crew in size and in frequency. Size caps at 6 goons. Frequency shortens
/// the regional and the global activity cooldowns by the multiplier, never below one hour.
/// </summary>
internal static class AmbushScaling {
    /// <summary>
    /// Both the point ring and the goon clamp use this cap, so the spawn points always cover the
    /// largest goon count the clamp can return.
    /// </summary>
    private const int MaxAmbushGoons = 6;

    /// <summary>
    /// Set by the ambush prefix and cleared by its postfix, so goon scaling applies only to
    /// SpawnMultipleGoons calls made inside SpawnAmbush.
    /// </summary>
    private static bool inAmbushSpawn;

    internal static void Apply(Harmony h) {
        Patching.Postfix(h, AccessTools.Method(typeof(CartelRegionActivities), nameof(CartelRegionActivities.GetNewCooldown), new[] { typeof(EMapRegion) }),
            typeof(AmbushScaling), nameof(RegionCooldown_Postfix));
        Patching.Postfix(h, AccessTools.Method(typeof(CartelActivities), nameof(CartelActivities.GetNewCooldown), System.Type.EmptyTypes),
            typeof(AmbushScaling), nameof(GlobalCooldown_Postfix));

        var spawn = AccessTools.Method(typeof(Ambush), nameof(Ambush.SpawnAmbush));
        Patching.Prefix(h, spawn, typeof(AmbushScaling), nameof(SpawnAmbush_Prefix));
        Patching.Postfix(h, spawn, typeof(AmbushScaling), nameof(SpawnAmbush_Postfix));

        Patching.Prefix(h, AccessTools.Method(typeof(GoonPool), nameof(GoonPool.SpawnMultipleGoons)),
            typeof(AmbushScaling), nameof(SpawnMultipleGoons_Prefix));
    }

    /// <summary>
    /// Divides a cooldown in hours by the frequency multiplier, keeping at least one hour.
    /// </summary>
    private static int ScaleCooldown(int hours, string what) {
        if (!Crew.Active(ScaledSystem.AmbushFrequency)) {
            return hours;
        }
        // Example: a 24 h cooldown at multiplier 1.5 becomes 16 h. A 1 h cooldown at multiplier 3
        // rounds to 0, and the Max keeps it at 1.
        var scaled = System.Math.Max(1, UnityEngine.Mathf.RoundToInt(hours / Crew.Multiplier(ScaledSystem.AmbushFrequency)));
        Log.Scaled(ScaledSystem.AmbushFrequency, what + " cooldown (h)", hours, scaled);
        return scaled;
    }

    private static void RegionCooldown_Postfix(ref int __result)
        => __result = ScaleCooldown(__result, "regional activity");

    private static void GlobalCooldown_Postfix(ref int __result)
        => __result = ScaleCooldown(__result, "global activity");

    private static void SpawnAmbush_Prefix(ref Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<UnityEngine.Vector3> __1) {
        if (!Crew.Active(ScaledSystem.AmbushSize) || __1 == null || __1.Length == 0) {
            return;
        }
        // The flag is set even when no points are added, because the goon count is still scaled in
        // SpawnMultipleGoons.
        inAmbushSpawn = true;
        if (__1.Length >= MaxAmbushGoons) {
            return;
        }
        // Ring extra points around the existing ones on walkable mesh.
        var points = new System.Collections.Generic.List<UnityEngine.Vector3>();
        for (var i = 0; i < __1.Length; i++) {
            points.Add(__1[i]);
        }
        var n = 0;
        // Vanilla points are reused round-robin. Each new point lies 1.5 units from one of them,
        // turned 137 degrees per added point so the ring does not stack.
        while (points.Count < MaxAmbushGoons) {
            var a = __1[n++ % __1.Length];
            var offset = a + UnityEngine.Quaternion.Euler(0f, 137f * points.Count, 0f) * UnityEngine.Vector3.forward * 1.5f;
            // If no navmesh lies within 2 units, the source point is reused, so the list still
            // reaches MaxAmbushGoons entries.
            points.Add(UnityEngine.AI.NavMesh.SamplePosition(offset, out var sample, 2f, UnityEngine.AI.NavMesh.AllAreas) ? sample.position : a);
        }
        __1 = points.ToArray();
    }

    private static void SpawnAmbush_Postfix()
        => inAmbushSpawn = false;

    /// <summary>
    /// Scales the goon count only while an ambush is spawning, never below the vanilla count and at most
    /// MaxAmbushGoons.
    /// </summary>
    private static void SpawnMultipleGoons_Prefix(ref int __1) {
        if (!inAmbushSpawn || !Crew.Active(ScaledSystem.AmbushSize)) {
            return;
        }
        // The lower clamp bound is the vanilla count, so a multiplier below 1 never shrinks an
        // ambush. Example: 4 goons at 1.4 gives 6, and 5 at 1.4 gives 7, which is capped to 6.
        var scaled = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.RoundToInt(__1 * Crew.Multiplier(ScaledSystem.AmbushSize)), __1, MaxAmbushGoons);
        Log.Scaled(ScaledSystem.AmbushSize, "ambush goons", __1, scaled);
        __1 = scaled;
    }
}
