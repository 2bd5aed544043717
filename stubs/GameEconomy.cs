// Stand-in for the game's economy, law and property (Il2CppScheduleOne.Economy, .Law, .Property): customers
// with their samples, unlocks and weekly deal data, suppliers, law intensity, foot patrols, properties and
// businesses.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Il2CppScheduleOne.Cartel;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Levelling;
using Il2CppScheduleOne.Map;

namespace Il2CppScheduleOne.Economy {
    public enum EUnlockType { DirectApproach, Recommendation }

    public class CustomerData : UnityEngine.Object {
        public float MinWeeklySpend, MaxWeeklySpend;
        public int MinOrdersPerWeek, MaxOrdersPerWeek;
    }

    public class Customer {
        public const int UnlockXP = 20;
        public const float UnlockInfluenceChange = -0.05f;

        public static Il2CppSystem.Collections.Generic.List<Customer> UnlockedCustomers = new Il2CppSystem.Collections.Generic.List<Customer>();
        public static Il2CppSystem.Collections.Generic.List<Customer> LockedCustomers = new Il2CppSystem.Collections.Generic.List<Customer>();

        public CustomerData CustomerData;
        public EMapRegion Region;
        /// <summary>How much the customer likes the sample's product, 0 to 1.</summary>
        public float SampleAppeal;

        public Customer() => LockedCustomers.Add(this);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetSampleSuccess() => SampleAppeal;

        /// <summary>Rolls the sample's success chance: on success the customer is unlocked and XP is granted.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SampleConsumed() {
            if (Random.Shared.NextDouble() >= GetSampleSuccess()) {
                return;
            }
            LockedCustomers.Remove(this);
            UnlockedCustomers.Add(this);
            OnCustomerUnlocked(EUnlockType.DirectApproach, true);
            NetworkSingleton<LevelManager>.Instance.AddXP(UnlockXP);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnCustomerUnlocked(EUnlockType unlockType, bool initial) {
            if (initial) {
                NetworkSingleton<CartelInfluence>.Instance.ChangeInfluence(Region, UnlockInfluenceChange);
            }
        }
    }

    public class Supplier {
        public float DeadDropLimit;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetDeadDropLimit() => DeadDropLimit;
    }
}

namespace Il2CppScheduleOne.Law {
    public class LawController {
        public float IntensityIncreasePerDay = 0.05f;
        public float Intensity;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DayPass() => Intensity += IntensityIncreasePerDay;
    }

    public class FootPatrolRoute { }

    public class LawManager {
        /// <summary>Each patrol started, with its number of officers.</summary>
        public readonly List<(FootPatrolRoute route, int officers)> Patrols = new List<(FootPatrolRoute, int)>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartFootpatrol(FootPatrolRoute route, int requestedMembers) => Patrols.Add((route, requestedMembers));
    }
}

namespace Il2CppScheduleOne.Property {
    public class Property : UnityEngine.Object {
        public static Il2CppSystem.Collections.Generic.List<Property> Properties = new Il2CppSystem.Collections.Generic.List<Property>();

        public string PropertyName;
        public float Price;

        public Property() => Properties.Add(this);
    }

    public class Business : Property {
        public static Il2CppSystem.Collections.Generic.List<Business> Businesses = new Il2CppSystem.Collections.Generic.List<Business>();

        public float LaunderCapacity;

        public Business() => Businesses.Add(this);
    }
}
