/*
 * Hooks the chapter panel's Reset so that, after the game builds its mode options, each option's
 * label can be replaced from dialog. Side A uses a key built from the area SID, and other sides
 * add their mode ID to that key. Options with no matching dialog entry keep their label.
 */
using MonoMod.Utils;

namespace Celeste.Mod.ReflectingPool.Utils {
    public static class CustomStartText {
        public static void Load() {
            On.Celeste.OuiChapterPanel.Reset += OnReset;
        }

        public static void Unload() {
            On.Celeste.OuiChapterPanel.Reset -= OnReset;
        }

        private static void OnReset(On.Celeste.OuiChapterPanel.orig_Reset orig, OuiChapterPanel self) {
            orig(self);

            string baseKey = ("reflectingpool_starttext_" + self.Area.GetSID()).DialogKeyify();

            var dyn = new DynData<OuiChapterPanel>(self);
            var modes = dyn.Get<List<OuiChapterPanel.Option>>("modes");
            if (modes == null) return;

            foreach (var mode in modes) {
                if (mode.ID == "A") {
                    if (Dialog.Has(baseKey)) mode.Label = Dialog.Clean(baseKey);
                } else {
                    string key = $"{baseKey}_{mode.ID}";
                    if (Dialog.Has(key)) mode.Label = Dialog.Clean(key);
                }
            }
        }
    }
}
