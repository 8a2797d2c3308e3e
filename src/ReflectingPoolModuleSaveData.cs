/*
 * Empty per-save-file data container, registered through the module's SaveDataType.
 */
namespace Celeste.Mod.ReflectingPool;

public class ReflectingPoolModuleSaveData : EverestModuleSaveData {
}
