/*
 * Registers the mod with Everest. The constructor stores the one instance in Instance, which the
 * static Settings, Session and SaveData accessors then cast from the base-class storage. Load
 * installs the dash color, chapter start text and grouped dash switch hooks, and Unload removes
 * them in the same order.
 */
using Celeste.Mod.ReflectingPool.Controllers;
using Celeste.Mod.ReflectingPool.Entities;
using Celeste.Mod.ReflectingPool.Utils;

namespace Celeste.Mod.ReflectingPool;

public class ReflectingPoolModule : EverestModule {
    public static ReflectingPoolModule Instance { get; private set; }

    public override Type SettingsType => typeof(ReflectingPoolModuleSettings);
    /// <summary>
    /// If this is read before the constructor has run, Instance is null and the access throws.
    /// </summary>
    public static ReflectingPoolModuleSettings Settings => (ReflectingPoolModuleSettings)Instance._Settings;

    public override Type SessionType => typeof(ReflectingPoolModuleSession);
    public static ReflectingPoolModuleSession Session => (ReflectingPoolModuleSession)Instance._Session;

    public override Type SaveDataType => typeof(ReflectingPoolModuleSaveData);
    public static ReflectingPoolModuleSaveData SaveData => (ReflectingPoolModuleSaveData)Instance._SaveData;

    public System.Random Random;
    public static int CurrentSeed;
    public ReflectingPoolModule() {
        Instance = this;
        Logger.SetLogLevel(nameof(ReflectingPoolModule), LogLevel.Info);
    }

    public override void Load() {
        DashColorController.Load();
        CustomStartText.Load();
        GroupedDashSwitch.Load();
    }
    public override void Unload() {
        DashColorController.Unload();
        CustomStartText.Unload();
        GroupedDashSwitch.Unload();
    }
}
