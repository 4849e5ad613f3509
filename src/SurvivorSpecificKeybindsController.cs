/*
 * Adds a survivor picker row to the mouse-and-keyboard settings panel. On Awake it clones the
 * Invert X bool entry as a shell, strips its carousel and label, and parents a copy of the
 * plugin's loaded SurvivorIconsHolder prefab inside it.
 */
using UnityEngine;

namespace SurvivorSpecificKeybinds
{
    public class SurvivorSpecificKeybindsController : MonoBehaviour
    {
        private bool init = false;
        public static SurvivorSpecificKeybindsController instance;
        public Transform kbmHolder;
        public string selectedBodyName = "DefaultDefaultDefault";
        public void Awake()
        {
            // instance is set before the init guard, so the latest Awake becomes the static
            // reference that the selector falls back to.
            instance = this;
            if (init) return;
            init = true;
            kbmHolder = transform.Find("SafeArea/SubPanelArea/SettingsSubPanel, Controls (M&KB)/Scroll View/Viewport/VerticalLayout");
            if (!kbmHolder) return;
            var boolSettings = kbmHolder.Find("SettingsEntryButton, Bool (Invert X)");
            if (!boolSettings) return;

            var survivorSelector = Object.Instantiate(boolSettings.gameObject, boolSettings.parent);
            // Sibling index 6 fixes where the new row sits among the panel's entries.
            survivorSelector.transform.SetSiblingIndex(6);

            var carrousel = survivorSelector.transform.Find("CarouselRect");
            if (carrousel)
                Object.Destroy(carrousel.gameObject);

            var buttonText = survivorSelector.transform.Find("ButtonText");
            if (buttonText)
                Object.Destroy(buttonText.gameObject);

            Object.Instantiate(SurvivorSpecificKeybindsPlugin.SurvivorIconsHolder, survivorSelector.transform);
        }
    }
}
