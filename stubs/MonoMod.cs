// Stand-in for MonoMod: DynData reads a private field by name, and the On.Celeste.* hook events, whose
// handlers the stand-in's hooked methods run around their own body (the last added runs outermost).
using System.Reflection;

namespace MonoMod.Utils {
    public class DynData<T> where T : class {
        private readonly T target;

        public DynData(T target) {
            this.target = target;
        }

        /// <summary>
        /// Only reads fields, unlike MonoMod's DynData, which can also set values and keep extra
        /// data of its own.
        /// </summary>
        public V Get<V>(string name) {
            for (Type type = typeof(T); type != null; type = type.BaseType) {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) return (V)field.GetValue(target);
            }
            return default;
        }
    }
}

namespace On.Celeste {
    internal static class Hooks {
        public static T Chain<T>(Delegate hooks, T body, Func<Delegate, T, T> wrap) where T : Delegate {
            foreach (Delegate hook in hooks?.GetInvocationList() ?? []) body = wrap(hook, body);
            return body;
        }
    }

    public static class Player {
        public delegate void orig_CreateTrail(global::Celeste.Player self);
        public delegate void hook_CreateTrail(orig_CreateTrail orig, global::Celeste.Player self);
        public static event hook_CreateTrail CreateTrail;

        internal static orig_CreateTrail Chain(orig_CreateTrail body) =>
            Hooks.Chain(CreateTrail, body, (hook, orig) => self => ((hook_CreateTrail)hook)(orig, self));
    }

    public static class OuiChapterPanel {
        public delegate void orig_Reset(global::Celeste.OuiChapterPanel self);
        public delegate void hook_Reset(orig_Reset orig, global::Celeste.OuiChapterPanel self);
        public static event hook_Reset Reset;

        internal static orig_Reset Chain(orig_Reset body) =>
            Hooks.Chain(Reset, body, (hook, orig) => self => ((hook_Reset)hook)(orig, self));
    }

    public static class Glider {
        public delegate void orig_OnCollideH(global::Celeste.Glider self, global::Celeste.CollisionData data);
        public delegate void hook_OnCollideH(orig_OnCollideH orig, global::Celeste.Glider self, global::Celeste.CollisionData data);
        public static event hook_OnCollideH OnCollideH;

        internal static orig_OnCollideH ChainOnCollideH(orig_OnCollideH body) =>
            Hooks.Chain(OnCollideH, body, (hook, orig) => (self, data) => ((hook_OnCollideH)hook)(orig, self, data));
    }

    public static class Seeker {
        public delegate void orig_SlammedIntoWall(global::Celeste.Seeker self, global::Celeste.CollisionData data);
        public delegate void hook_SlammedIntoWall(orig_SlammedIntoWall orig, global::Celeste.Seeker self, global::Celeste.CollisionData data);
        public static event hook_SlammedIntoWall SlammedIntoWall;

        internal static orig_SlammedIntoWall ChainSlammedIntoWall(orig_SlammedIntoWall body) =>
            Hooks.Chain(SlammedIntoWall, body, (hook, orig) => (self, data) => ((hook_SlammedIntoWall)hook)(orig, self, data));
    }

    public static class TheoCrystal {
        public delegate void orig_OnCollideH(global::Celeste.TheoCrystal self, global::Celeste.CollisionData data);
        public delegate void hook_OnCollideH(orig_OnCollideH orig, global::Celeste.TheoCrystal self, global::Celeste.CollisionData data);
        public delegate void orig_OnCollideV(global::Celeste.TheoCrystal self, global::Celeste.CollisionData data);
        public delegate void hook_OnCollideV(orig_OnCollideV orig, global::Celeste.TheoCrystal self, global::Celeste.CollisionData data);
        public static event hook_OnCollideH OnCollideH;
        public static event hook_OnCollideV OnCollideV;

        internal static orig_OnCollideH ChainOnCollideH(orig_OnCollideH body) =>
            Hooks.Chain(OnCollideH, body, (hook, orig) => (self, data) => ((hook_OnCollideH)hook)(orig, self, data));

        internal static orig_OnCollideV ChainOnCollideV(orig_OnCollideV body) =>
            Hooks.Chain(OnCollideV, body, (hook, orig) => (self, data) => ((hook_OnCollideV)hook)(orig, self, data));
    }
}
