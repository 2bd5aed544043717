/*
 * Wraps the MelonLoader logger, and Init must be called before any message because every method
 * dereferences it. Scaled writes debug lines only while DebugLog is on, and it skips a line when
 * the same system and item would repeat its last logged value.
 */
using System.Collections.Generic;
using MelonLoader;

namespace CrewScaling
{
    internal static class Log
    {
        static MelonLogger.Instance logger;

        /// <summary>
        /// Maps "System:what" to the last "base-&gt;scaled" text logged for it.
        /// </summary>
        static readonly Dictionary<string, string> lastLogged = new Dictionary<string, string>();

        internal static void Init(MelonLogger.Instance instance) => logger = instance;

        /// <summary>True when debug logging is enabled.</summary>
        internal static bool On => Config.DebugLog.Value;

        internal static void Info(string msg) => logger.Msg(msg);
        internal static void Warn(string msg) => logger.Warning(msg);
        internal static void Error(string msg) => logger.Error(msg);

        /// <summary>Debug log of a base and scaled value; each distinct value per system and item is logged once.</summary>
        internal static void Scaled(ScaledSystem system, string what, object baseValue, object scaledValue)
        {
            if (!Config.DebugLog.Value) return;
            string key = system.ToString() + ":" + what;
            string value = baseValue?.ToString() + "->" + scaledValue?.ToString();
            // Only the previous value is compared, so a change A->B followed by a change back to A
            // logs all three lines.
            if (lastLogged.TryGetValue(key, out var previous) && previous == value) return;
            lastLogged[key] = value;
            // The multiplier is shown with up to three decimals.
            logger.Msg($"[{system} x{Crew.Multiplier(system):0.###}] {what}: {baseValue} -> {scaledValue}");
        }
    }
}
