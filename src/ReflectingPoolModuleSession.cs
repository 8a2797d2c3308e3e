/*
 * Empty per-session data container, registered through the module's SessionType.
 */
namespace Celeste.Mod.ReflectingPool;

public class ReflectingPoolModuleSession : EverestModuleSession {
}
