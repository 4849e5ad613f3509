/*
 * Switches a user profile's keyboard, mouse and joystick maps to one survivor body's set when its
 * icon button is used, and tints the button to show which set is active. TestCall writes the
 * chosen maps into the profile, pushes them to the first local user's Rewired player and refreshes
 * the controller glyphs. It then records the body name in the plugin's static currentSurvivorBody,
 * which Update reads every frame to pick the button color.
 */
using RoR2;
using UnityEngine;
using UnityEngine.UI;

namespace SurvivorSpecificKeybinds
{
    public class SurvivorSpecificKeybindsButtonController : MonoBehaviour
    {
        public string bodyName;
        public SurvivorSpecificKeybindsSelectorController survivorSpecificKeybindsSelectorController;
        public RawImage rawImage;
        public Color selectedColor;
        public Color unselectedColor;
        /// <summary>
        /// The sentinel name DefaultDefaultDefault restores the profile's stored default maps. Any
        /// other name has the body's data fetched or created by the utils before its maps are
        /// copied in.
        /// </summary>
        public void TestCall()
        {
            SurvivorSpecificKeybindsUtils.EnsureUserProfileDefaultMaps();
            UserProfile userProfile = SurvivorSpecificKeybindsUtils.GetUserProfile();
            if (userProfile is null) return;
            if (bodyName == "DefaultDefaultDefault")
            {
                // If no default map is stored for this profile, TryGetValue fails and the current
                // map is kept, so the profile never ends up with a missing map from this branch.
                userProfile.joystickMap = SurvivorSpecificKeybindsUtils.defaultJoystickMaps.TryGetValue(userProfile, out var joyMap) ? joyMap : userProfile.joystickMap;
                userProfile.keyboardMap = SurvivorSpecificKeybindsUtils.defaultKeyboardMaps.TryGetValue(userProfile, out var kbMap) ? kbMap : userProfile.keyboardMap;
                userProfile.mouseMap = SurvivorSpecificKeybindsUtils.defaultMouseMaps.TryGetValue(userProfile, out var mouseMap) ? mouseMap : userProfile.mouseMap;
            }
            else
            {
                SurvivorSpecificKeybindsData data = SurvivorSpecificKeybindsUtils.EnsureUserProfileSurvivorSpecificKeybindsData(userProfile, bodyName);
                userProfile.keyboardMap = data.keyboardMap;
                userProfile.mouseMap = data.mouseMap;
                userProfile.joystickMap = data.joystickMap;
            }
            LocalUser firstLocalUser = LocalUserManager.GetFirstLocalUser();
            firstLocalUser.ApplyUserProfileBindingsToRewiredPlayer();
            RoR2.UI.MPEventSystem.RefreshAllControllerGlyphs();
            SurvivorSpecificKeybindsPlugin.currentSurvivorBody = bodyName;
        }
        public void Update()
        {
            // The default button also shows as selected while no body name has been recorded yet,
            // meaning null, empty or whitespace.
            if (bodyName == "DefaultDefaultDefault" && BepInEx.Utility.IsNullOrWhiteSpace(SurvivorSpecificKeybindsPlugin.currentSurvivorBody))
            {
                rawImage.color = selectedColor;
            }
            else
            {
                if (bodyName == SurvivorSpecificKeybindsPlugin.currentSurvivorBody)
                {
                    rawImage.color = selectedColor;
                }
                else
                {
                    rawImage.color = unselectedColor;
                }
            }
        }
    }
}
