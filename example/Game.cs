using System.Collections.Generic;
using System.IO;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Zio.FileSystems;

namespace SurvivorSpecificKeybinds.Example
{
    /// <summary>
    /// What the loader and the game do around the plugin, and no more.
    /// </summary>
    public static class Game
    {
        public static SurvivorSpecificKeybindsPlugin plugin;
        public static SaveSystemSteam saveSystem;
        public static GameObject panel;

        /// <summary>
        /// Takes a saves folder as cloud storage, has the loader create the plugin (once, as it does), loads the
        /// profiles and logs in the first.
        /// </summary>
        public static LocalUser Start(string savesFolder, bool loadFinished = true)
        {
            var physical = new PhysicalFileSystem();
            Directory.CreateDirectory(savesFolder);
            RoR2Application.cloudStorage = new SubFileSystem(physical, physical.ConvertPathFromInternal(Path.GetFullPath(savesFolder)));
            if (!plugin)
            {
                new GameObject("RoR2Application").AddComponent<RoR2Application>();
                plugin = new GameObject("BepInEx_Manager").AddComponent<SurvivorSpecificKeybindsPlugin>();
            }
            saveSystem = new SaveSystemSteam();
            saveSystem.LoadUserProfiles();
            LocalUserManager.SetLocalUsers(saveSystem.loadedUserProfiles.Values.First());
            RoR2Application.loadFinished = loadFinished;
            return LocalUserManager.GetFirstLocalUser();
        }

        /// <summary>Opens a settings panel in place of the open one, and runs a frame.</summary>
        public static void OpenSettings()
        {
            if (panel) Object.Destroy(panel);
            panel = Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/UI/SettingsPanelTitle.prefab").WaitForCompletion());
            Engine.RunFrame();
        }

        public static Transform ControlsList => panel.transform.Find("SafeArea/SubPanelArea/SettingsSubPanel, Controls (M&KB)/Scroll View/Viewport/VerticalLayout");

        public static SurvivorSpecificKeybindsSelectorController Row => ControlsList.GetChild(6).Find("SurvivorIconsHolder(Clone)")?.GetComponent<SurvivorSpecificKeybindsSelectorController>();

        /// <summary>The row's active portraits, in order.</summary>
        public static List<SurvivorSpecificKeybindsButtonController> Portraits => Row.survivorIconsHolder.Cast<Transform>()
            .Where(portrait => portrait.gameObject.activeSelf)
            .Select(portrait => portrait.GetComponent<SurvivorSpecificKeybindsButtonController>()).ToList();

        /// <summary>A click on a portrait of the open panel, then a frame; false when no portrait has that body.</summary>
        public static bool Click(string bodyName)
        {
            var portrait = Portraits.FirstOrDefault(found => found.bodyName == bodyName);
            if (!portrait) return false;
            portrait.TestCall();
            Engine.RunFrame();
            return true;
        }

        /// <summary>The panel's rebinding of an action in the profile's current keyboard map.</summary>
        public static void Bind(string action, string key)
        {
            var localUser = LocalUserManager.GetFirstLocalUser();
            localUser.userProfile.keyboardMap.bindings[action] = key;
            localUser.ApplyUserProfileBindingsToRewiredPlayer();
        }

        /// <summary>The local user's body becomes a new copy of that survivor's body prefab; no name: no body.</summary>
        public static bool SetBody(string bodyName)
        {
            var survivor = SurvivorCatalog.survivorDefs.FirstOrDefault(found => bodyName == null || found.bodyPrefab.name == bodyName);
            if (survivor == null) return false;
            LocalUserManager.GetFirstLocalUser().SetBody(bodyName == null ? null : Object.Instantiate(survivor.bodyPrefab).GetComponent<CharacterBody>());
            return true;
        }

        public static void StartRun() => new GameObject("Run").AddComponent<Run>();
    }
}
