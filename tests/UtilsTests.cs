/*
 * Tests the plugin's static helpers on their own: language tokens, config entries, string cutting,
 * controller map cloning, and per-profile lookups. The lookups cover default maps and per-body
 * keybind data, which the hooks and the settings row build on.
 */
using RoR2;
using Rewired;
using Xunit;

namespace SurvivorSpecificKeybinds.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void AddLanguageToken_AddsOrOverwritesAStringInEnglishByDefault()
        {
            // A second add for the same token overwrites the first. With no language given, the
            // string goes to "en".
            SurvivorSpecificKeybindsUtils.AddLanguageToken("SSK_TITLE", "Keys");
            SurvivorSpecificKeybindsUtils.AddLanguageToken("SSK_TITLE", "Survivor keys");
            SurvivorSpecificKeybindsUtils.AddLanguageToken("SSK_TITLE", "Touches", "fr");
            Assert.Equal("Survivor keys", Language.GetOrCreateLanguage("en").stringsByToken["SSK_TITLE"]);
            Assert.Equal("Touches", Language.GetOrCreateLanguage("fr").stringsByToken["SSK_TITLE"]);
        }

        [Fact]
        public void CreateConfig_BindsAnEntryInThePluginsConfigOnce()
        {
            // The game is started first so the plugin is loaded, since CreateConfig binds in that
            // plugin's config.
            SettingsTests.Start();
            var entry = SurvivorSpecificKeybindsUtils.CreateConfig("General", "Enabled", true, "Turns the plugin on.");
            Assert.True(entry.Value);
            // The value is changed before binding again to show that the second call returns the
            // first entry, not a new one with the default.
            entry.Value = false;
            Assert.Same(entry, SurvivorSpecificKeybindsUtils.CreateConfig("General", "Enabled", true, "Turns the plugin on."));
        }

        [Fact]
        public void StringHelpers_CleanExtensionsAndCutUpToTheFirstMatch()
        {
            // The ".xml" in the middle is removed, so "a.xml.bak" becomes "a.bak".
            Assert.Equal("/UserProfiles/a.bak", "/UserProfiles/a.xml.bak".CleanString());
            // Everything up to and including the first "/" is cut. A string without the separator
            // stays whole, and null gives an empty string.
            Assert.Equal("b/c", SurvivorSpecificKeybindsUtils.RemoveUpToAndIncluding("a/b/c", "/"));
            Assert.Equal("abc", SurvivorSpecificKeybindsUtils.RemoveUpToAndIncluding("abc", "/"));
            Assert.Equal("", SurvivorSpecificKeybindsUtils.RemoveUpToAndIncluding(null, "/"));
        }

        [Fact]
        public void Clone_GivesAnEqualIndependentMapAndKeepsNull()
        {
            var map = new KeyboardMap { bindings = { ["Jump"] = "Space" } };
            // The copy has the same XML and the same map type, but changing it leaves the original
            // alone. Cloning null gives null instead of throwing.
            var copy = map.Clone();
            Assert.Equal(map.ToXmlString(), copy.ToXmlString());
            copy.bindings["Jump"] = "F";
            Assert.Equal("Space", map.bindings["Jump"]);
            Assert.IsType<MouseMap>(new MouseMap().Clone());
            Assert.IsType<JoystickMap>(new JoystickMap().Clone());
            Assert.Null(((KeyboardMap)null).Clone());
        }

        [Fact]
        public void Lookups_KeepTheFirstDefaultsAndOneEntryPerBody()
        {
            var profile = new UserProfile();
            // The first call stores the profile's current map as its default. Replacing
            // profile.keyboardMap later does not change that stored map, and a null profile gives
            // null.
            var defaultMap = SurvivorSpecificKeybindsUtils.EnsureUserProfileDefaultKeyboardMap(profile);
            profile.keyboardMap = new KeyboardMap();
            Assert.Same(defaultMap, SurvivorSpecificKeybindsUtils.EnsureUserProfileDefaultKeyboardMap(profile));
            Assert.Null(SurvivorSpecificKeybindsUtils.EnsureUserProfileDefaultMouseMap(null));

            Assert.False(SurvivorSpecificKeybindsUtils.TryGetUserProfileSurvivorSpecificInputsData(profile, "MageBody", out _));
            // The body's data is first made from the stored defaults. Later calls return the same
            // object, which is kept in the plugin's table under the profile and the body name.
            var mage = SurvivorSpecificKeybindsUtils.EnsureUserProfileSurvivorSpecificKeybindsData(profile, "MageBody");
            Assert.Equal(defaultMap.ToXmlString(), mage.keyboardMap.ToXmlString());
            Assert.Same(mage, SurvivorSpecificKeybindsUtils.EnsureUserProfileSurvivorSpecificKeybindsData(profile, "MageBody"));
            Assert.True(SurvivorSpecificKeybindsUtils.TryGetUserProfileSurvivorSpecificInputsData(profile, "MageBody", out var found));
            Assert.Same(mage, found);
            Assert.True(SurvivorSpecificKeybindsPlugin.keyValuePairs.TryGetValue(profile, out var save));
            Assert.Same(mage, save.keyValuePairs["MageBody"]);
        }
    }
}
