/*
 * Tests how the plugin's hooks tie survivor-specific keybinds to the game's body change, profile
 * save and profile load. All of it is driven through the example host's Game calls on fresh temp
 * folders. RebindCommando gives Commando its own Jump key and then picks the default portrait
 * again, so the profile's maps are back on the defaults. Each test then checks the input player's
 * live bindings or the files written beside the profile.
 */
using System;
using System.IO;
using SurvivorSpecificKeybinds.Example;
using Xunit;

namespace SurvivorSpecificKeybinds.Tests
{
    public class HookTests
    {
        /// <summary>Commando's own maps, with Jump on F, then the default portrait chosen again.</summary>
        private static void RebindCommando()
        {
            Game.OpenSettings();
            Game.Click("CommandoBody");
            Game.Bind("Jump", "F");
            Game.Click("DefaultDefaultDefault");
        }

        /// <summary>
        /// Builds the plugin's file path from the first local user's profile file name minus its
        /// extension. For example, a profile "abc.xml" gives
        /// folder/UserProfiles/abc/SurvivorSpecificKeybinds.xml. It must be called after Game.Start
        /// has logged a user in.
        /// </summary>
        private static string KeybindFile(string folder) => Path.Combine(folder, "UserProfiles", Path.GetFileNameWithoutExtension(LocalUser().userProfile.fileName), "SurvivorSpecificKeybinds.xml");

        private static RoR2.LocalUser LocalUser() => RoR2.LocalUserManager.GetFirstLocalUser();

        [Fact]
        public void BodyChange_AppliesTheMapsStoredForThatBodyElseTheDefaults()
        {
            var localUser = SettingsTests.Start();
            RebindCommando();
            // Commando gets its own F. Huntress has no maps of its own and gets the defaults'
            // Space.
            Game.SetBody("CommandoBody");
            Assert.Equal("F", localUser.inputPlayer.keyboardMap.bindings["Jump"]);
            Game.SetBody("HuntressBody");
            Assert.Equal("Space", localUser.inputPlayer.keyboardMap.bindings["Jump"]);
            // Passing through Commando first shows that a null body brings back the defaults
            // rather than keeping the last body's maps.
            Game.SetBody("CommandoBody");
            Game.SetBody(null);
            Assert.Equal("Space", localUser.inputPlayer.keyboardMap.bindings["Jump"]);
        }

        [Fact]
        public void Save_KeepsTheDefaultMapsInTheProfileAndWritesTheSurvivorsBesideIt()
        {
            var folder = SettingsTests.NewFolder();
            var localUser = Game.Start(folder);
            // A save before any survivor has its own maps writes no keybind file.
            Game.saveSystem.StartSave(localUser.userProfile, true);
            Assert.False(File.Exists(KeybindFile(folder)));

            RebindCommando();
            // Commando is selected again, so the profile holds Commando's map while saving. The
            // save leaves that same map object in place. It still writes the default Space to the
            // profile file and Commando's F to the keybind file.
            Game.Click("CommandoBody");
            var commandoMap = localUser.userProfile.keyboardMap;
            Game.saveSystem.StartSave(localUser.userProfile, true);
            Assert.Same(commandoMap, localUser.userProfile.keyboardMap);
            Assert.Contains("element=\"Space\"", File.ReadAllText(Path.Combine(folder, "UserProfiles", localUser.userProfile.fileName)));
            var keybinds = File.ReadAllText(KeybindFile(folder));
            Assert.Contains("<BodyName>CommandoBody</BodyName>", keybinds);
            Assert.Contains("element=\"F\"", keybinds);
        }

        [Fact]
        public void Load_ReadsTheProfilesKeybindFileIntoItsSurvivorMaps()
        {
            var folder = SettingsTests.NewFolder();
            Game.Start(folder);
            RebindCommando();
            Game.saveSystem.StartSave(LocalUser().userProfile, true);

            // A second start on the same folder loads from disk, so Commando's data found here
            // came from the saved keybind file.
            var localUser = Game.Start(folder);
            Assert.True(SurvivorSpecificKeybindsUtils.TryGetUserProfileSurvivorSpecificInputsData(localUser.userProfile, "CommandoBody", out var commando));
            Assert.Equal("F", commando.keyboardMap.bindings["Jump"]);
        }

        [Theory]
        [InlineData("not XML")]
        [InlineData("<SurvivorSpecificKeybinds><SurvivorSpecificKeybindsSlot><BodyName>CommandoBody</BodyName></SurvivorSpecificKeybindsSlot><SurvivorSpecificKeybindsSlot><BodyName>CommandoBody</BodyName></SurvivorSpecificKeybindsSlot></SurvivorSpecificKeybinds>")]
        public void Load_LogsABadKeybindFileAndLeavesTheProfileOnItsDefaults(string contents)
        {
            var folder = SettingsTests.NewFolder();
            Game.Start(folder);
            Game.saveSystem.StartSave(LocalUser().userProfile, true);
            // The bad keybind file is written beside a saved profile. The cases are text that is
            // not XML and a file that lists CommandoBody twice.
            Directory.CreateDirectory(Path.GetDirectoryName(KeybindFile(folder)));
            File.WriteAllText(KeybindFile(folder), contents);

            // The stub logger writes to the console, so output is captured here. It is restored in
            // finally so that later tests write to the real console again.
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try
            {
                Game.Start(folder);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("[Error:Survivor Specific Keybinds]", log.ToString());
            // Commando still gets Space, so nothing from the bad file became Commando's maps.
            Game.SetBody("CommandoBody");
            Assert.Equal("Space", LocalUser().inputPlayer.keyboardMap.bindings["Jump"]);
        }
    }
}
