// Stand-in for the game's generated hook events (On.RoR2 and IL.RoR2). On hooks: the game's method calls
// the subscribed hooks, the last added outermost, handing on its own body as orig. IL hooks: the game's
// method runs its body as the manipulators changed it (MonoMod.Cil.ILHook).
using System;
using MonoMod.Cil;
using RoR2;

namespace On.RoR2
{
    public static class SaveSystem
    {
        public delegate void orig_LoadUserProfiles(global::RoR2.SaveSystem self);
        public delegate void hook_LoadUserProfiles(orig_LoadUserProfiles orig, global::RoR2.SaveSystem self);
        private static hook_LoadUserProfiles hooks;
        public static event hook_LoadUserProfiles LoadUserProfiles { add => hooks += value; remove => hooks -= value; }

        internal static void Invoke(orig_LoadUserProfiles orig, global::RoR2.SaveSystem self)
        {
            foreach (hook_LoadUserProfiles hook in hooks?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                var inner = orig;
                orig = s => hook(inner, s);
            }
            orig(self);
        }
    }

    public static class SaveSystemSteam
    {
        public delegate void orig_StartSave(global::RoR2.SaveSystemSteam self, UserProfile userProfile, bool blocking);
        public delegate void hook_StartSave(orig_StartSave orig, global::RoR2.SaveSystemSteam self, UserProfile userProfile, bool blocking);
        private static hook_StartSave hooks;
        public static event hook_StartSave StartSave { add => hooks += value; remove => hooks -= value; }

        internal static void Invoke(orig_StartSave orig, global::RoR2.SaveSystemSteam self, UserProfile userProfile, bool blocking)
        {
            foreach (hook_StartSave hook in hooks?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                var inner = orig;
                orig = (s, u, b) => hook(inner, s, u, b);
            }
            orig(self, userProfile, blocking);
        }
    }
}

namespace IL.RoR2
{
    public static class LocalUser
    {
        internal static readonly ILHook<Action<global::RoR2.LocalUser>> rebuildControlChain = new ILHook<Action<global::RoR2.LocalUser>>(typeof(global::RoR2.LocalUser), "RebuildControlChain");
        public static event ILContext.Manipulator RebuildControlChain { add => rebuildControlChain.Add(value); remove => rebuildControlChain.Remove(value); }
    }

    public static class SaveSystem
    {
        internal static readonly ILHook<On.RoR2.SaveSystem.orig_LoadUserProfiles> loadUserProfiles = new ILHook<On.RoR2.SaveSystem.orig_LoadUserProfiles>(typeof(global::RoR2.SaveSystem), "LoadUserProfiles");
        public static event ILContext.Manipulator LoadUserProfiles { add => loadUserProfiles.Add(value); remove => loadUserProfiles.Remove(value); }
    }
}
