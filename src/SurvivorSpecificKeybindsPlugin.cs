/*
 * Keeps separate input bindings for each survivor body by hooking the game's profile loading,
 * saving and body-change code. While profiles load, a survivor XML file stored beside each profile
 * is parsed into keyValuePairs, and that data is handed to
 * SurvivorSpecificKeybindsUtils.inputsByBodyNames once loading ends. When the local user's body
 * changes, that body's maps or the stored defaults are written into the profile and applied to
 * Rewired. On save, the default maps are swapped in so the normal profile file keeps them, and the
 * survivor maps are written to their own file on a background task.
 */
using BepInEx;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using RoR2;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Zio;
using Zio.FileSystems;
namespace SurvivorSpecificKeybinds
{
    [BepInPlugin(ModGuid, ModName, ModVer)]
    [System.Serializable]
    public class SurvivorSpecificKeybindsPlugin : BaseUnityPlugin
    {
        public const string ModGuid = "com.syreria.survivorspecifickeybinds";
        public const string ModName = "Survivor Specific Keybinds";
        public const string ModVer = "0.1.0";
        /// <summary>
        /// Save data parsed from each profile's survivor file, keyed by the profile. It is read on
        /// save and handed to the utils after loading.
        /// </summary>
        public static RoR2BepInExPack.Utilities.FixedConditionalWeakTable<UserProfile, SurvivorSpecificKeybindsSave> keyValuePairs = new RoR2BepInExPack.Utilities.FixedConditionalWeakTable<UserProfile, SurvivorSpecificKeybindsSave>();
        public static AssetBundle assetBundle;
        public static GameObject SurvivorIconsHolder;
        public static SurvivorSpecificKeybindsPlugin instance;
        /// <summary>
        /// Set by the icon buttons' TestCall and read by their Update to tint the selected icon.
        /// Null or whitespace marks the default button as selected.
        /// </summary>
        public static string currentSurvivorBody;
        public void Awake()
        {
            instance = this;

            // Adding the controller to the settings title prefab makes panels instantiated from it
            // run the picker injection in their Awake.
            Addressables.LoadAssetAsync<GameObject>("RoR2/Base/UI/SettingsPanelTitle.prefab").WaitForCompletion().AddComponent<SurvivorSpecificKeybindsController>();

            // The bundle is read from an assetbundles folder next to the plugin file. Reading
            // .assetBundle on the request waits until the load has finished.
            assetBundle = AssetBundle.LoadFromFileAsync(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Info.Location), "assetbundles", "survivorspecificsettingsassets")).assetBundle;
            SurvivorIconsHolder = assetBundle.LoadAsset<GameObject>("Assets/SurvivorSpecificSettings/SurvivorIconsHolder.prefab");

            SetHooks();
        }
        static bool hooksSet = false;
        private static void SetHooks()
        {
            // Stops the hooks from being subscribed a second time if Awake runs again.
            if (hooksSet) return;
            hooksSet = true;
            IL.RoR2.LocalUser.RebuildControlChain += LocalUser_RebuildControlChain;
            On.RoR2.SaveSystemSteam.StartSave += SaveSystemSteam_StartSave;
            IL.RoR2.SaveSystem.LoadUserProfiles += SaveSystem_LoadUserProfiles;
            On.RoR2.SaveSystem.LoadUserProfiles += SaveSystem_LoadUserProfiles1;
        }

        /// <summary>
        /// Runs after the original load, by which point the IL hook below has filled keyValuePairs.
        /// Each profile's dictionary object is stored into inputsByBodyNames as it is, not as a
        /// copy.
        /// </summary>
        private static void SaveSystem_LoadUserProfiles1(On.RoR2.SaveSystem.orig_LoadUserProfiles orig, SaveSystem self)
        {
            orig(self);
            foreach (var item in keyValuePairs)
            {
                SurvivorSpecificKeybindsUtils.inputsByBodyNames[item.Key] = item.Value.keyValuePairs;
            }
        }

        private static void SaveSystem_LoadUserProfiles(ILContext il)
        {
            ILCursor c = new ILCursor(il);
            // The value 6 is only a starting value. MatchLdloc replaces it with the local index
            // loaded just before AddLoadedUserProfile, and on a failed match the method returns
            // before the index is used.
            int userProfileIndex = 6;
            if (!(c.TryGotoNext(MoveType.After,
                x => x.MatchLdloc(out userProfileIndex),
                x => x.MatchCall<SaveSystem>(nameof(SaveSystem.AddLoadedUserProfile)))))
            {

                instance.Logger.LogError("IL Hook " + il.Method.Name + " failed!");
                return;
            }
            // The cursor sits after the AddLoadedUserProfile call. The same profile local is
            // loaded again and passed to LoadSurvivorSpecificKeybinds, so the profile just added
            // has its survivor file read right away.
            c.Emit(OpCodes.Ldloc, userProfileIndex);
            c.EmitDelegate<Action<UserProfile>>(LoadSurvivorSpecificKeybinds);
        }

        private static void LoadSurvivorSpecificKeybinds(UserProfile userProfile)
        {
            FileSystem storage = RoR2Application.cloudStorage;
            // Each profile gets its own directory named after its cleaned file name. The directory
            // is created when it is missing so that the enumeration below has a path to list.
            var userProfileFilePath = "/UserProfiles/" + SurvivorSpecificKeybindsUtils.CleanString(userProfile.fileName);
            instance.Logger.LogInfo("Reading path: " + userProfileFilePath);
            if (!storage.DirectoryExists(userProfileFilePath))
            {
                storage.CreateDirectory(userProfileFilePath);
            }
            var files = storage.EnumeratePaths(userProfileFilePath);
            foreach (var file in files)
            {
                // EnumeratePaths also yields directories, and only files are opened.
                if (!storage.FileExists(file))
                {
                    continue;
                }
                instance.Logger.LogInfo("fullpath: " + file.FullName);
                // Any file whose name ends with SurvivorSpecificKeybinds.xml is parsed. If several
                // match, the last one parsed successfully is the one left in keyValuePairs.
                if (file.FullName.EndsWith("SurvivorSpecificKeybinds.xml"))
                {
                    try
                    {
                        using Stream fileStream = storage.OpenFile(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                        if (fileStream == null)
                        {

                            continue;
                        }
                        using TextReader textReader = new StreamReader(fileStream, Encoding.UTF8);
                        if (textReader == null)
                        {

                            continue;
                        }
                        XDocument xdoc = XDocument.Load(textReader);
                        if (xdoc == null)
                        {

                            continue;
                        }
                        SurvivorSpecificKeybindsSave inputsData = SurvivorSpecificKeybindsSave.FromXml(xdoc);
                        // If FromXml fails it returns null, and the profile keeps its default
                        // bindings.
                        if (inputsData != null)
                            keyValuePairs[userProfile] = inputsData;
                    }
                    catch (Exception ex)
                    {
                        // A read or parse failure for one file is logged, and the loop goes on
                        // with the next file.
                        instance.Logger.LogError(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the profile save. The base save runs with the default maps in place, so the main
        /// profile file is written with the default bindings. Afterwards, the survivor maps that
        /// were active are put back into the profile.
        /// </summary>
        private static void SaveSystemSteam_StartSave(On.RoR2.SaveSystemSteam.orig_StartSave orig, SaveSystemSteam self, UserProfile userProfile, bool blocking)
        {
            SurvivorSpecificKeybindsUtils.EnsureUserProfileDefaultMaps(userProfile);
            var prevKeyBoardMap = userProfile.keyboardMap;
            var prevMouseMap = userProfile.mouseMap;
            var prevJoystickMap = userProfile.joystickMap;
            userProfile.keyboardMap = SurvivorSpecificKeybindsUtils.defaultKeyboardMaps[userProfile];
            userProfile.mouseMap = SurvivorSpecificKeybindsUtils.defaultMouseMaps[userProfile];
            userProfile.joystickMap = SurvivorSpecificKeybindsUtils.defaultJoystickMaps[userProfile];
            orig(self, userProfile, blocking);
            userProfile.keyboardMap = prevKeyBoardMap;
            userProfile.mouseMap = prevMouseMap;
            userProfile.joystickMap = prevJoystickMap;
            // Nothing more is written when this profile has no loaded save data or when that data
            // holds no body entries.
            if (!keyValuePairs.TryGetValue(userProfile, out var data)) return;
            if (data.keyValuePairs == null || !(data.keyValuePairs.Count > 0)) return;
            // The output target is worked out on the calling thread, and the task only builds the
            // XML and writes it.
            FileOutput output = SurvivorSpecificKeybindsUtils.GetFileOutput(userProfile);
            Task task = null;
            // Follows the save system's task pattern: the task raises the file I/O indicator and
            // is registered as an active task. Its finally block lowers the indicator and
            // unregisters the task even when the write throws.
            task = new Task(delegate
            {
                try
                {
                    try
                    {
                        FileIoIndicatorManager.IncrementActiveWriteCount();
                        XDocument doc = data.ToXml();
                        SurvivorSpecificKeybindsUtils.SaveFileOutput(self, doc, output);
                    }
                    catch (Exception)
                    {
                        RoR2Application.onNextUpdate += delegate
                        {
                        };
                        throw;
                    }
                }
                finally
                {
                    FileIoIndicatorManager.DecrementActiveWriteCount();
                    self.RemoveActiveTask(task);
                }
            });
            self.AddActiveTask(task);
            task.Start(TaskScheduler.Default);
            // A blocking save waits for the write to finish, then drains the save system's file
            // output queue before returning.
            if (blocking)
            {
                task.Wait();
                self.ProcessFileOutputQueue();
            }
        }

        private static void LocalUser_RebuildControlChain(ILContext il)
        {
            ILCursor c = new ILCursor(il);
            // With the default MoveType, the new call is placed before the ldarg.0 and ldfld
            // onBodyChanged pair. The profile's maps are therefore already switched by the time
            // the code that reads onBodyChanged runs.
            if (c.TryGotoNext(
                 x => x.MatchLdarg(0),
                 x => x.MatchLdfld<LocalUser>(nameof(LocalUser.onBodyChanged))))
            {
                c.Emit(OpCodes.Ldarg_0);
                c.EmitDelegate<Action<LocalUser>>(OnBodyChanged);
            }
            else
            {
                instance.Logger.LogError("IL Hook " + il.Method.Name + " failed!");
            }
        }

        /// <summary>
        /// Picks the maps for the new body. With no body or no saved entry it uses the stored
        /// defaults; otherwise it uses the body's saved maps. Each branch applies the result to the
        /// Rewired player and refreshes the glyphs.
        /// </summary>
        private static void OnBodyChanged(LocalUser localUser)
        {
            UserProfile userProfile = localUser.userProfile;
            if (userProfile is null) return;
            SurvivorSpecificKeybindsUtils.EnsureUserProfileDefaultMaps(userProfile);
            if (!localUser.cachedBody)
            {
                userProfile.keyboardMap = SurvivorSpecificKeybindsUtils.defaultKeyboardMaps[userProfile];
                userProfile.mouseMap = SurvivorSpecificKeybindsUtils.defaultMouseMaps[userProfile];
                userProfile.joystickMap = SurvivorSpecificKeybindsUtils.defaultJoystickMaps[userProfile];
                localUser.ApplyUserProfileBindingsToRewiredPlayer();
                RoR2.UI.MPEventSystem.RefreshAllControllerGlyphs();
                return;
            }
            // Spawned bodies carry Unity's (Clone) suffix. Removing it gives the prefab name that
            // the icon buttons use, so FooBody(Clone) becomes FooBody.
            var bodyName = localUser.cachedBody.name.Replace("(Clone)", "");
            if (SurvivorSpecificKeybindsUtils.TryGetUserProfileSurvivorSpecificInputsData(userProfile, bodyName, out var data))
            {
                userProfile.keyboardMap = data.keyboardMap;
                userProfile.joystickMap = data.joystickMap;
                userProfile.mouseMap = data.mouseMap;
                localUser.ApplyUserProfileBindingsToRewiredPlayer();
                RoR2.UI.MPEventSystem.RefreshAllControllerGlyphs();
            }
            else
            {
                userProfile.keyboardMap = SurvivorSpecificKeybindsUtils.defaultKeyboardMaps[userProfile];
                userProfile.mouseMap = SurvivorSpecificKeybindsUtils.defaultMouseMaps[userProfile];
                userProfile.joystickMap = SurvivorSpecificKeybindsUtils.defaultJoystickMaps[userProfile];
                localUser.ApplyUserProfileBindingsToRewiredPlayer();
                RoR2.UI.MPEventSystem.RefreshAllControllerGlyphs();
            }
        }
    }
}
