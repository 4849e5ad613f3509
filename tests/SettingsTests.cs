/*
 * Tests the survivor row that the plugin adds to the controls settings panel. They cover the
 * controllers that start-up attaches, the row's place and portraits once the panel opens, how its
 * height follows the grid, when it is empty or hidden, and how clicking portraits swaps the
 * profile's maps. Every test starts the game on its own new folder.
 */
using System;
using System.IO;
using System.Linq;
using RoR2;
using SurvivorSpecificKeybinds.Example;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Xunit;

// The plugin, the game and the engine share static state, as in the game: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SurvivorSpecificKeybinds.Tests
{
    public class SettingsTests
    {
        /// <summary>The game started on a new saves folder, through the example host.</summary>
        internal static LocalUser Start(bool loadFinished = true) => Game.Start(NewFolder(), loadFinished);

        /// <summary>
        /// A new GUID folder on each call keeps tests from reading each other's saved profiles and
        /// keybind files.
        /// </summary>
        internal static string NewFolder() => Path.Combine(Path.GetTempPath(), "ssk-tests", Guid.NewGuid().ToString("N"));

        private static bool Selected(SurvivorSpecificKeybindsButtonController portrait) => portrait.rawImage.color.Equals(portrait.selectedColor);

        [Fact]
        public void Start_GivesTheSettingsPanelPrefabTheControllerAndLoadsTheIconsHolder()
        {
            Start();
            var prefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/UI/SettingsPanelTitle.prefab").WaitForCompletion();
            Assert.NotNull(prefab.GetComponent<SurvivorSpecificKeybindsController>());
            Assert.NotNull(SurvivorSpecificKeybindsPlugin.SurvivorIconsHolder.GetComponent<SurvivorSpecificKeybindsSelectorController>());
            Assert.Equal(8, prefab.transform.Find("SafeArea/SubPanelArea/SettingsSubPanel, Controls (M&KB)/Scroll View/Viewport/VerticalLayout").childCount);
        }

        [Fact]
        public void OpenedPanel_GetsTheSurvivorRowAtIndexSixWithOnePortraitPerSurvivor()
        {
            Start();
            Game.OpenSettings();
            // The row sits at index 6 and is a clone of the Invert X bool entry with its carousel
            // and button text removed.
            var row = Game.ControlsList.GetChild(6);
            Assert.Equal("SettingsEntryButton, Bool (Invert X)(Clone)", row.name);
            Assert.Null(row.Find("CarouselRect"));
            Assert.Null(row.Find("ButtonText"));
            // The default portrait comes first, then one portrait per catalog survivor in catalog
            // order. Skip(1) leaves out the default, which has no survivor icon.
            Assert.Equal(new[] { "DefaultDefaultDefault", "CommandoBody", "HuntressBody", "MageBody" }, Game.Portraits.Select(portrait => portrait.bodyName));
            Assert.Equal(SurvivorCatalog.survivorDefs.Select(survivor => survivor.bodyPrefab.GetComponent<CharacterBody>().portraitIcon), Game.Portraits.Skip(1).Select(portrait => portrait.rawImage.texture));
            // One row of 64 high cells, padding 4 and 4, and the extra 10.
            Assert.Equal(82, row.GetComponent<LayoutElement>().preferredHeight);
        }

        [Fact]
        public void UpdateHeight_FitsTheRowToTheGridsRowsAndColumns()
        {
            Start();
            Game.OpenSettings();
            var row = Game.Row;
            var layoutElement = row.transform.parent.GetComponent<LayoutElement>();
            // (150 - 4 - 4 + 8) / (64 + 8): 2 columns, so the 4 portraits take 2 rows.
            row.gridLayoutGroup.transform.GetComponent<RectTransform>().rect.width = 150;
            row.UpdateHeight();
            // 2 rows of 64 with spacing 8 between them, plus padding 4 and 4 and the extra 10,
            // make 154.
            Assert.Equal(4 + 4 + 2 * 64 + 8 + 10, layoutElement.preferredHeight);
            // 4 fixed columns hold all 4 portraits in one row: 4 + 4 + 64 + 10 = 82. This check
            // reads minHeight, so UpdateHeight sets that too.
            row.gridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            row.gridLayoutGroup.constraintCount = 4;
            row.UpdateHeight();
            Assert.Equal(4 + 4 + 64 + 10, layoutElement.minHeight);
        }

        [Fact]
        public void Row_HasNoPortraitsBeforeLoadingHasFinished()
        {
            // With loading unfinished, the opened panel gets the row but no portraits.
            Start(loadFinished: false);
            Game.OpenSettings();
            Assert.Empty(Game.Portraits);
        }

        [Fact]
        public void Row_IsHiddenDuringARun()
        {
            Start();
            // StartRun creates a run object, which makes itself the run instance.
            Game.StartRun();
            try
            {
                Game.OpenSettings();
                Assert.False(Game.Row.gameObject.activeSelf);
            }
            finally
            {
                // The run object is destroyed even if the assertion fails, since the game state is
                // static and shared with later tests.
                UnityEngine.Object.Destroy(Run.instance.gameObject);
            }
        }

        [Fact]
        public void Click_SwapsInTheSurvivorsOwnMapsAndTheDefaultPortraitRestoresTheDefaults()
        {
            // Cleared because it is static plugin state that earlier tests can leave set, and the
            // first check expects the default portrait to be selected.
            SurvivorSpecificKeybindsPlugin.currentSurvivorBody = null;
            var localUser = Start();
            var profile = localUser.userProfile;
            var defaultKeyboardMap = profile.keyboardMap;
            var defaultMouseMap = profile.mouseMap;
            Game.OpenSettings();
            Assert.Equal(new[] { true, false, false, false }, Game.Portraits.Select(Selected));

            Game.Click("CommandoBody");
            Assert.Equal(new[] { false, true, false, false }, Game.Portraits.Select(Selected));
            // Clicking Commando swaps new map objects into the profile, so the bind below changes
            // only Commando's maps.
            Assert.NotSame(defaultKeyboardMap, profile.keyboardMap);
            Assert.NotSame(defaultMouseMap, profile.mouseMap);
            Game.Bind("Jump", "F");
            Assert.Equal("F", localUser.inputPlayer.keyboardMap.bindings["Jump"]);

            Game.Click("DefaultDefaultDefault");
            // The default portrait puts the very same default map objects back.
            Assert.Same(defaultKeyboardMap, profile.keyboardMap);
            Assert.Same(defaultMouseMap, profile.mouseMap);
            Assert.Equal("Space", localUser.inputPlayer.keyboardMap.bindings["Jump"]);
            // Huntress has no maps of its own yet, so it shows the defaults. Commando keeps its F
            // across the switches.
            Game.Click("HuntressBody");
            Assert.Equal("Space", localUser.inputPlayer.keyboardMap.bindings["Jump"]);
            Game.Click("CommandoBody");
            Assert.Equal("F", localUser.inputPlayer.keyboardMap.bindings["Jump"]);
        }
    }
}
