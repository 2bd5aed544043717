/*
 * Names the game systems that the scaling classes pass to Crew.Active, Crew.Multiplier and
 * Log.Scaled.
 */
namespace CrewScaling {
    public enum ScaledSystem {
        RankXp,
        CustomerUnlocks,
        CartelInfluence,
        CartelQuota,
        AmbushFrequency,
        AmbushSize,
        PolicePressure,
        DealVolume,
        Laundering,
        SupplierLimits,
        Prices,
    }
}
