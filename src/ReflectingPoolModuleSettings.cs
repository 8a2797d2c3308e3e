/*
 * Empty settings container, registered through the module's SettingsType; it declares no options.
 */
namespace Celeste.Mod.ReflectingPool;

public class ReflectingPoolModuleSettings : EverestModuleSettings {
}
