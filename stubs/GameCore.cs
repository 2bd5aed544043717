// Stand-in for the game's core (Il2CppScheduleOne): its singletons, load state, networked variables,
// players and their crime data, the daily summary and rank levelling. One process plays the host or a
// client; the generated RPC methods call straight through to what the other side would run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using UnityEngine;

namespace Il2CppScheduleOne.DevUtilities {
    public abstract class NetworkSingleton<T> : UnityEngine.Object where T : NetworkSingleton<T> {
        public static T Instance { get; private set; }

        /// <summary>Called by the engine when the object wakes: it becomes the live instance.</summary>
        public virtual void Awake() => Instance = (T)this;
    }

    public static class GameManager {
        public static bool IS_TUTORIAL;
    }
}

namespace Il2CppScheduleOne.Persistence {
    public class LoadManager : NetworkSingleton<LoadManager> {
        public bool IsGameLoaded { get; set; }
    }
}

namespace Il2CppScheduleOne.Variables {
    public enum EVariableMode { Global, Player }

    public enum EVariableReplicationMode { Local, Networked }

    public class BaseVariable {
        private readonly VariableDatabase.EVariableType type;
        private object value;

        internal BaseVariable(VariableDatabase.EVariableType type, string initialValue) {
            this.type = type;
            SetValue(initialValue);
        }

        public Il2CppSystem.Object GetValue() => new Il2CppSystem.Object(value);

        internal void SetValue(string text)
            => value = type == VariableDatabase.EVariableType.Number ? float.Parse(text, CultureInfo.InvariantCulture) : bool.Parse(text);
    }

    public class VariableDatabase : NetworkSingleton<VariableDatabase> {
        public enum EVariableType { Bool, Number }

        public readonly Dictionary<string, BaseVariable> VariableDict = new Dictionary<string, BaseVariable>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Awake() => base.Awake();

        public void CreateVariable(string name, EVariableType type, string initialValue, bool persistent,
            EVariableMode mode, Player owner, EVariableReplicationMode replicationMode)
            => VariableDict.Add(name, new BaseVariable(type, initialValue));

        /// <summary>An unknown name is ignored.</summary>
        public void SetVariableValue(string variableName, string value, bool network = true) {
            if (VariableDict.TryGetValue(variableName, out var variable)) {
                variable.SetValue(value);
            }
        }
    }
}

namespace Il2CppScheduleOne.PlayerScripts {
    public class Player {
        public bool IsOwner { get; set; }
    }

    public class PlayerCrimeData {
        public enum EPursuitLevel { None, Investigating, Arresting, NonLethal, Lethal }

        public Player Player;
        public float TimeSinceSighted;
        public EPursuitLevel CurrentPursuitLevel;
        public float CurrentPursuitLevelDuration;

        /// <summary>Called by the engine every frame.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Update() => CurrentPursuitLevelDuration += Time.deltaTime;
    }
}

namespace Il2CppScheduleOne.UI {
    public class DailySummary : NetworkSingleton<DailySummary> {
        public int XPGained;

        public void AddXP(int xp) => XPGained += xp;
    }
}

namespace Il2CppScheduleOne.Levelling {
    public enum ERank { Street_Rat, Hoodlum, Peddler, Hustler, Bagman, Enforcer, Shot_Caller, Block_Boss, Underlord, Baron, Kingpin }

    public struct FullRank {
        public ERank Rank;
        public int Tier;

        public FullRank(ERank rank, int tier) {
            Rank = rank;
            Tier = tier;
        }

        public override string ToString() => Rank + " " + Tier;
    }

    public class LevelManager : NetworkSingleton<LevelManager> {
        public int XP { get; set; }
        public int TotalXP { get; set; }
        public ERank Rank { get; set; }
        public int Tier { get; set; } = 1;
        public bool HasChanged;

        /// <summary>Each rank-up that IncreaseTierNetworked sent, from and to.</summary>
        public readonly List<(FullRank from, FullRank to)> RankUps = new List<(FullRank, FullRank)>();

        public float XPToNextTier {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => TierXP(Rank);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetXPForTier(ERank rank) => TierXP(rank);

        /// <summary>The vanilla table: round(lerp(200, 2500, rank / rank count) / 25) * 25.</summary>
        private static int TierXP(ERank rank)
            => Mathf.RoundToInt(Mathf.Round(Mathf.Lerp(200f, 2500f, (int)rank / (float)Enum.GetValues<ERank>().Length) / 25f) * 25f);

        public FullRank GetFullRank() => new FullRank(Rank, Tier);

        public void SetData(object connection, ERank rank, int tier, int xp, int totalXp) {
            Rank = rank;
            Tier = tier;
            XP = xp;
            TotalXP = totalXp;
        }

        /// <summary>Sent to the server, which grants it.</summary>
        public void AddXP(int xp) => RpcWriter___Server_AddXP_2971(xp);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RpcWriter___Server_AddXP_2971(int xp) => AddXPLocal(xp);

        public void AddXPLocal(int xp) => RpcLogic___AddXPLocal_3412(xp);

        /// <summary>The vanilla grant.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RpcLogic___AddXPLocal_3412(int xp) {
            NetworkSingleton<DailySummary>.Instance.AddXP(xp);
            XP += xp;
            TotalXP += xp;
            HasChanged = true;
            var before = GetFullRank();
            while (XP >= TierXP(Rank)) {
                XP -= TierXP(Rank);
                Tier++;
                if (Tier > 5 && Rank != ERank.Kingpin) {
                    Tier = 1;
                    Rank++;
                }
            }
            if (!before.Equals(GetFullRank())) {
                IncreaseTierNetworked(before, GetFullRank());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void IncreaseTierNetworked(FullRank before, FullRank after) => RankUps.Add((before, after));
    }
}
