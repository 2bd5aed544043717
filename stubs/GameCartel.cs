// Stand-in for the game's map regions and cartel (Il2CppScheduleOne.Map, Il2CppScheduleOne.Cartel): activity
// cooldowns, ambushes and the goons they spawn, regional influence and the truce deal.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace Il2CppScheduleOne.Map {
    public enum EMapRegion { Northtown, Westville, Downtown, Docks, Suburbia, Uptown }
}

namespace Il2CppScheduleOne.Cartel {
    public class CartelRegionActivities {
        public int CooldownHours = 24;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetNewCooldown(EMapRegion region) => CooldownHours;
    }

    public class CartelActivities {
        public int CooldownHours = 24;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetNewCooldown() => CooldownHours;
    }

    public class Ambush {
        public GoonPool GoonPool;
        public int GoonCount = 3;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SpawnAmbush(Player target, Il2CppStructArray<Vector3> spawnPoints)
            => GoonPool.SpawnMultipleGoons(spawnPoints[0], GoonCount, spawnPoints);
    }

    public class GoonPool {
        /// <summary>Where each goon spawned.</summary>
        public readonly List<Vector3> Spawned = new List<Vector3>();

        /// <summary>The goons go to the spawn points in turn, or to the origin when there are none.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SpawnMultipleGoons(Vector3 origin, int count, Il2CppStructArray<Vector3> spawnPoints) {
            for (var i = 0; i < count; i++) {
                Spawned.Add(spawnPoints == null || spawnPoints.Length == 0 ? origin : spawnPoints[i % spawnPoints.Length]);
            }
        }
    }

    public class CartelInfluence : NetworkSingleton<CartelInfluence> {
        public readonly Dictionary<EMapRegion, float> Influence = new Dictionary<EMapRegion, float>();

        /// <summary>Sent to the server, which applies it.</summary>
        public void ChangeInfluence(EMapRegion region, float amount) => RpcWriter___Server_ChangeInfluence_1102(region, amount);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RpcWriter___Server_ChangeInfluence_1102(EMapRegion region, float amount) => RpcLogic___ChangeInfluence_1102(region, amount);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RpcLogic___ChangeInfluence_1102(EMapRegion region, float amount)
            => Influence[region] = Influence.GetValueOrDefault(region) + amount;
    }

    public class CartelDealManager {
        public int ProductQuantityMin = 10;
        public int ProductQuantityMax = 20;
        public int RequestedQuantity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartDeal() => RequestedQuantity = Random.Shared.Next(ProductQuantityMin, ProductQuantityMax + 1);
    }
}
