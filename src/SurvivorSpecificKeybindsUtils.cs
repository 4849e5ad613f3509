using RoR2;
using System.Collections.Generic;
using BepInEx.Configuration;
using System;
using System.IO;
using Rewired;
using System.Xml.Linq;
using System.Xml;
using RoR2BepInExPack.Utilities;
using System.Text;

namespace SurvivorSpecificKeybinds {
    #region helper methods
    public static class SurvivorSpecificKeybindsUtils
    {
        /// <summary>
        /// Weak tables keyed by profile let entries go away with the profile instead of keeping it
        /// alive.
        /// </summary>
        public static FixedConditionalWeakTable<UserProfile, KeyboardMap> defaultKeyboardMaps = new FixedConditionalWeakTable<UserProfile, KeyboardMap>();
        public static FixedConditionalWeakTable<UserProfile, MouseMap> defaultMouseMaps = new FixedConditionalWeakTable<UserProfile, MouseMap>();
        public static FixedConditionalWeakTable<UserProfile, JoystickMap> defaultJoystickMaps = new FixedConditionalWeakTable<UserProfile, JoystickMap>();


        /// <summary>
        /// Per profile, maps a body name to its keybind copies; filled by
        /// EnsureUserProfileSurvivorSpecificKeybindsData.
        /// </summary>
        public static FixedConditionalWeakTable<UserProfile, Dictionary<string, SurvivorSpecificKeybindsData>> inputsByBodyNames = new FixedConditionalWeakTable<UserProfile, Dictionary<string, SurvivorSpecificKeybindsData>>();


        /// <summary>
        /// Ensures that the default control maps of the local user profile have been saved for future use if neccessary.
        /// </summary>
        public static void EnsureUserProfileDefaultMaps() => EnsureUserProfileDefaultMaps(GetUserProfile());

        /// <summary>
        /// Ensures that the default control maps of a user profile have been saved for future use if neccessary.
        /// </summary>
        /// <param name="userProfile">The user profile to access.</param>
        public static void EnsureUserProfileDefaultMaps(UserProfile userProfile)
        {
            // Each map is recorded on its own, so a profile that already has one stored still gets
            // the others filled in.
            EnsureUserProfileDefaultKeyboardMap(userProfile);
            EnsureUserProfileDefaultMouseMap(userProfile);
            EnsureUserProfileDefaultJoystickMap(userProfile);
        }

        /// <summary>
        /// Ensures that the default keyboard map of the local user profile has been saved for future use if neccessary.
        /// </summary>
        public static KeyboardMap EnsureUserProfileDefaultKeyboardMap() => EnsureUserProfileDefaultKeyboardMap(GetUserProfile());

        /// <summary>
        /// Ensures that the default keyboard map of a user profile has been saved for future use if neccessary.
        /// </summary>
        /// <param name="userProfile">The user profile to access.</param>
        public static KeyboardMap EnsureUserProfileDefaultKeyboardMap(UserProfile userProfile)
        {
            // Returns null when no profile is given, for example when the parameterless overload
            // finds no local user.
            if (userProfile is null)
                return null;
            // Only the first call per profile records the map; later calls return that first map
            // even if the profile's keyboardMap has since been replaced, which is what keeps the
            // original default available.
            if (!defaultKeyboardMaps.TryGetValue(userProfile, out KeyboardMap keyboardMap))
            {
                // Stores the profile's map object itself, not a copy, so later edits to that same
                // object also show through the stored default.
                keyboardMap = userProfile.keyboardMap;
                defaultKeyboardMaps.Add(userProfile, keyboardMap);
            }
            return keyboardMap;
        }

        /// <summary>
        /// Ensures that the default mouse map of the local user profile has been saved for future use if neccessary.
        /// </summary>
        public static MouseMap EnsureUserProfileDefaultMouseMap() => EnsureUserProfileDefaultMouseMap(GetUserProfile());

        /// <summary>
        /// Ensures that the default mouse map of a user profile has been saved for future use if neccessary.
        /// </summary>
        /// <param name="userProfile">The user profile to access.</param>
        public static MouseMap EnsureUserProfileDefaultMouseMap(UserProfile userProfile)
        {
            if (userProfile is null)
                return null;
            if (!defaultMouseMaps.TryGetValue(userProfile, out MouseMap mouseMap))
            {
                mouseMap = userProfile.mouseMap;
                defaultMouseMaps.Add(userProfile, mouseMap);
            }
            return mouseMap;
        }

        /// <summary>
        /// Ensures that the default joystick map of the local user profile has been saved for future use if neccessary.
        /// </summary>
        public static JoystickMap EnsureUserProfileDefaultJoystickMap() => EnsureUserProfileDefaultJoystickMap(GetUserProfile());

        /// <summary>
        /// Ensures that the default joystick map of a user profile has been saved for future use if neccessary.
        /// </summary>
        /// <param name="userProfile">The user profile to access.</param>
        public static JoystickMap EnsureUserProfileDefaultJoystickMap(UserProfile userProfile)
        {
            if (userProfile is null)
                return null;
            if (!defaultJoystickMaps.TryGetValue(userProfile, out JoystickMap joystickMap))
            {
                joystickMap = userProfile.joystickMap;
                defaultJoystickMaps.Add(userProfile, joystickMap);
            }
            return joystickMap;
        }

        /// <summary>
        /// Ensures that the <see cref="SurvivorSpecificKeybindsData"/> exists for the local user profile
        /// </summary>
        /// <param name="bodyName">The body name of the <see cref="SurvivorSpecificKeybindsData"/> to get.</param>
        public static SurvivorSpecificKeybindsData EnsureUserProfileSurvivorSpecificKeybindsData(string bodyName) => EnsureUserProfileSurvivorSpecificKeybindsData(GetUserProfile(), bodyName);
        /// <summary>
        /// Ensures that the <see cref="SurvivorSpecificKeybindsData"/> exists for the passed in <paramref name="userProfile"/>
        /// </summary>
        /// <param name="userProfile">The user profile to access.</param>
        /// <param name="bodyName">The body name of the <see cref="SurvivorSpecificKeybindsData"/> to get.</param>
        public static SurvivorSpecificKeybindsData EnsureUserProfileSurvivorSpecificKeybindsData(UserProfile userProfile, string bodyName) {
            // No profile means nothing is created or registered.
            if (userProfile is null)
                return null;
            if (!inputsByBodyNames.TryGetValue(userProfile, out Dictionary<string, SurvivorSpecificKeybindsData> survivorSpecificInputsData)) {
                survivorSpecificInputsData = new Dictionary<string, SurvivorSpecificKeybindsData>();
                // A new per-body dictionary starts with this body's entry already in it, so the
                // lookup below finds it and returns the same object.
                survivorSpecificInputsData[bodyName] = new SurvivorSpecificKeybindsData {
                    bodyName = bodyName,
                    joystickMap = defaultJoystickMaps.TryGetValue(userProfile, out JoystickMap joystickMap) ? joystickMap.Clone() : userProfile.joystickMap.Clone(),
                    keyboardMap = defaultKeyboardMaps.TryGetValue(userProfile, out KeyboardMap keyboardMap) ? keyboardMap.Clone() : userProfile.keyboardMap.Clone(),
                    mouseMap = defaultMouseMaps.TryGetValue(userProfile, out MouseMap mouseMap) ? mouseMap.Clone() : userProfile.mouseMap.Clone()
                };
                inputsByBodyNames[userProfile] = survivorSpecificInputsData;
            }
            // Returns an existing entry untouched; only missing bodies get fresh copies of the
            // defaults.
            if (!survivorSpecificInputsData.TryGetValue(bodyName, out SurvivorSpecificKeybindsData data)) {
                data = new SurvivorSpecificKeybindsData {
                    bodyName = bodyName,
                    joystickMap = defaultJoystickMaps.TryGetValue(userProfile, out JoystickMap joystickMap) ? joystickMap.Clone() : userProfile.joystickMap.Clone(),
                    keyboardMap = defaultKeyboardMaps.TryGetValue(userProfile, out KeyboardMap keyboardMap) ? keyboardMap.Clone() : userProfile.keyboardMap.Clone(),
                    mouseMap = defaultMouseMaps.TryGetValue(userProfile, out MouseMap mouseMap) ? mouseMap.Clone() : userProfile.mouseMap.Clone()
                };
                survivorSpecificInputsData[bodyName] = data;
            }
            // The save record points at the same dictionary instance, so bodies added later are
            // picked up when the settings are saved without re-registering.
            if (SurvivorSpecificKeybindsPlugin.keyValuePairs.TryGetValue(userProfile, out SurvivorSpecificKeybindsSave save)) {
                save.keyValuePairs = survivorSpecificInputsData;
            } else {
                SurvivorSpecificKeybindsPlugin.keyValuePairs[userProfile] = new SurvivorSpecificKeybindsSave {
                    keyValuePairs = survivorSpecificInputsData
                };
            }
            return data;
        }

        /// <summary>
        /// Tries to get the <see cref="SurvivorSpecificKeybindsData"/> for a <paramref name="userProfile"/> and <paramref name="bodyName"/>
        /// </summary>
        /// <param name="userProfile">The user profile to access.</param>
        /// <param name="bodyName">The body name of the <see cref="SurvivorSpecificKeybindsData"/> to get.</param>
        /// <param name="survivorSpecificInputsData">The resulting <see cref="SurvivorSpecificKeybindsData"/>.</param>
        public static bool TryGetUserProfileSurvivorSpecificInputsData(UserProfile userProfile, string bodyName, out SurvivorSpecificKeybindsData survivorSpecificInputsData)
        {
            // Throws if userProfile is null, unlike the Ensure methods which return null.
            if (inputsByBodyNames.TryGetValue(userProfile, out Dictionary<string, SurvivorSpecificKeybindsData> dict) && dict.TryGetValue(bodyName, out survivorSpecificInputsData))
            {
                return true;
            }
            survivorSpecificInputsData = null;
            return false;
        }

        public static FileOutput GetFileOutput(UserProfile userProfile) {
            // Strips a .xml or .cfg extension from the profile path and uses the rest as a folder,
            // e.g. "profiles/abc.xml" becomes "profiles/abc/SurvivorSpecificKeybinds.xml".
            string text = userProfile.filePath.FullName.CleanString() + "/SurvivorSpecificKeybinds.xml";
            // Contents start empty; SaveFileOutput fills them before queuing.
            return new FileOutput {
                fileReference = new FileReference {
                    path = text,
                    fileSystem = userProfile.fileSystem
                },
                requestTime = DateTime.UtcNow,
                contents = Array.Empty<byte>()
            };
        }

        public static void SaveFileOutput(SaveSystem saveSystem, XDocument xDocument, FileOutput fileOutput) {
            using (MemoryStream memoryStream = new MemoryStream()) {
                // UTF8Encoding(false) writes no byte order mark at the start of the file.
                using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, new UTF8Encoding(false))) {
                    xDocument.Save(xmlTextWriter);
                    // Flush must come before reading the length, or buffered XML would be missing
                    // from the copied bytes.
                    xmlTextWriter.Flush();
                    fileOutput.contents = new byte[memoryStream.Length];
                    // Rewinds because writing left the stream position at the end.
                    memoryStream.Seek(0L, SeekOrigin.Begin);
                    memoryStream.Read(fileOutput.contents, 0, fileOutput.contents.Length);
                }
            }
            // Queued only after the contents are filled, so the save system never sees the empty
            // array.
            saveSystem.EnqueueFileOutput(fileOutput);
        }

        public static string CleanString(this String str) {
            // Removes every occurrence, not only a trailing extension, so a path like "a.xml.bak"
            // becomes "a.bak".
            return str.Replace(".xml", "").Replace(".cfg", "");
        }

        public static UserProfile GetUserProfile() {
            // Only the first local user is considered; other local players get null-free lookups
            // only through the overloads taking a profile.
            LocalUser localUser = LocalUserManager.GetFirstLocalUser();
            if (localUser is null)
                return null;
            return localUser.userProfile;
        }

        public static KeyboardMap Clone(this KeyboardMap sourceMap) {
            if (sourceMap is null)
                return null;
            // Round-trips through XML so the result is a separate map; changes to the copy do not
            // affect the source.
            return ControllerMap.CreateFromXml(ControllerType.Keyboard, sourceMap.ToXmlString()) as KeyboardMap;
        }

        public static MouseMap Clone(this MouseMap sourceMap) {
            if (sourceMap is null)
                return null;
            return ControllerMap.CreateFromXml(ControllerType.Mouse, sourceMap.ToXmlString()) as MouseMap;
        }

        public static JoystickMap Clone(this JoystickMap sourceMap) {
            if (sourceMap is null)
                return null;
            return ControllerMap.CreateFromXml(ControllerType.Joystick, sourceMap.ToXmlString()) as JoystickMap;
        }

        public static void AddLanguageToken(string token, string text) => AddLanguageToken(token, text, "en");

        public static void AddLanguageToken(string token, string text, string lang) {

            var language = Language.GetOrCreateLanguage(lang);
            if(language is null)
                return;

            // An existing token is overwritten, so the last registration wins.
            if (language.stringsByToken.ContainsKey(token)) {
                language.stringsByToken[token] = text;
            } else {
                language.stringsByToken.Add(token, text);
            }
        }

        public static ConfigEntry<T> CreateConfig<T>(string sectionName, string configName, T defaultValue, string description) {
            return SurvivorSpecificKeybindsPlugin.instance.Config.Bind<T>(sectionName, configName, defaultValue, description);
        }

        public static string RemoveUpToAndIncluding(string source, string target, StringComparison comparison = StringComparison.Ordinal) {
            // Null or empty input returns the source unchanged, with null turned into an empty
            // string.
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(target))
                return source ?? string.Empty;
            int index = source.IndexOf(target, comparison);
            if (index == -1)
                return source;
            // Cuts after the first match only, e.g. source "a/b/c" with target "/" gives "b/c".
            return source.Substring(index + target.Length);
        }
    }
    #endregion
}
