// Stand-in for the Everest mod loader: the module base types, the logger, the custom entity
// attribute, its extensions, and the loader that builds a mod's module, its entities by their
// [CustomEntity] ids and its screen wipes by their type names.
using System.Reflection;
using System.Text.RegularExpressions;
using Monocle;

namespace Celeste.Mod {
    public abstract class EverestModule {
        public virtual Type SettingsType => null;
        public virtual Type SessionType => null;
        public virtual Type SaveDataType => null;
        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;
        public EverestModuleSaveData _SaveData;

        public abstract void Load();
        public abstract void Unload();
    }

    public class EverestModuleSettings { }

    public class EverestModuleSession { }

    public class EverestModuleSaveData { }

    public enum LogLevel { Info }

    public static class Logger {
        private static readonly Dictionary<string, LogLevel> levels = new();

        public static void SetLogLevel(string tag, LogLevel level) => levels[tag] = level;
    }

    public static class Extensions {
        public static string GetSID(this AreaKey area) => AreaData.Areas[area.ID].SID;

        /// <summary>Every character that a dialog key can't hold becomes '_'.</summary>
        public static string DialogKeyify(this string text) => Regex.Replace(text, "[^A-Za-z0-9_]", "_");
    }

    public static class Everest {
        private static readonly List<Assembly> mods = new();

        /// <summary>Builds the mod's one module with its settings, session and save data, then calls Load.</summary>
        public static EverestModule LoadModule(Assembly assembly) {
            Type type = assembly.GetTypes().Single(t => t.IsSubclassOf(typeof(EverestModule)) && !t.IsAbstract);
            EverestModule module = (EverestModule)Activator.CreateInstance(type);
            module._Settings = (EverestModuleSettings)Activator.CreateInstance(module.SettingsType);
            module._Session = (EverestModuleSession)Activator.CreateInstance(module.SessionType);
            module._SaveData = (EverestModuleSaveData)Activator.CreateInstance(module.SaveDataType);
            mods.Add(assembly);
            module.Load();
            return module;
        }

        public static void UnloadModule(EverestModule module) {
            module.Unload();
            mods.Remove(module.GetType().Assembly);
        }

        /// <summary>The entity whose [CustomEntity] id the data names, built through its (EntityData, Vector2) constructor.</summary>
        public static Entity LoadEntity(EntityData data, Vector2 offset) {
            Type type = mods.SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.GetCustomAttributes<Entities.CustomEntityAttribute>().Any(a => a.IDs.Contains(data.Name)));
            return type == null ? null : (Entity)Activator.CreateInstance(type, data, offset);
        }

        /// <summary>The wipe a map's meta names by its full type name.</summary>
        public static ScreenWipe LoadWipe(string typeName, Scene scene, bool wipeIn, Action onComplete = null) {
            Type type = mods.Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null && t.IsSubclassOf(typeof(ScreenWipe)));
            return type == null ? null : (ScreenWipe)Activator.CreateInstance(type, scene, wipeIn, onComplete);
        }
    }
}

namespace Celeste.Mod.Entities {
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEntityAttribute : Attribute {
        public readonly string[] IDs;

        public CustomEntityAttribute(params string[] ids) {
            IDs = ids;
        }
    }
}
