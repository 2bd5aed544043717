// Stand-in for MelonLoader, the mod loader: the mod's base class, its console logger, and the
// preferences, whose saved values it reads from UserData/MelonPreferences.cfg as the loader does.
using System;
using System.IO;
using Tomlet;
using Tomlet.Models;

namespace MelonLoader {
    public abstract class MelonMod {
        protected MelonMod() {
            var name = GetType().Assembly.GetName().Name;
            LoggerInstance = new MelonLogger.Instance(name);
            HarmonyInstance = new HarmonyLib.Harmony(name);
        }

        public MelonLogger.Instance LoggerInstance { get; }
        public HarmonyLib.Harmony HarmonyInstance { get; }

        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
    }

    public static class MelonLogger {
        public class Instance {
            private readonly string name;

            public Instance(string name) => this.name = name;

            /// <summary>
            /// Writes only to the console, where MelonLoader also writes each line to its log file.
            /// </summary>
            public void Msg(string text) => Console.WriteLine($"[{name}] {text}");
            public void Warning(string text) => Console.WriteLine($"[{name}] [WARNING] {text}");
            public void Error(string text) => Console.WriteLine($"[{name}] [ERROR] {text}");
        }
    }

    public static class MelonPreferences {
        /// <summary>Relative to the game's folder, the working directory.</summary>
        public const string FilePath = "UserData/MelonPreferences.cfg";

        public static MelonPreferences_Category CreateCategory(string identifier, string displayName) {
            TomlTable saved = null;
            if (File.Exists(FilePath)) {
                var document = TomlParser.ParseFile(FilePath);
                if (document.ContainsKey(identifier)) {
                    saved = document.GetSubTable(identifier);
                }
            }
            return new MelonPreferences_Category(saved);
        }
    }

    public class MelonPreferences_Category {
        private readonly TomlTable saved;

        internal MelonPreferences_Category(TomlTable saved) => this.saved = saved;

        /// <summary>The saved value where the file holds one, else the default.</summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName, string description) {
            // displayName and description are dropped here, while MelonLoader keeps them on the
            // entry it returns.
            var value = saved != null && saved.ContainsKey(identifier) ? TomletMain.To<T>(saved.GetValue(identifier)) : defaultValue;
            return new MelonPreferences_Entry<T> { Value = value };
        }
    }

    public class MelonPreferences_Entry<T> {
        public T Value { get; set; }
    }
}
