/*
 * Fills a grid with one icon button per catalog survivor and keeps the enclosing layout element
 * tall enough to show every active button. Awake builds the buttons once, after the game has
 * finished loading, and copies each body prefab's name and portrait into a button instance. Update
 * recomputes the grid height every frame from the active children, column count, cell size,
 * spacing and padding.
 */
using RoR2;
using UnityEngine;
using UnityEngine.UI;

namespace SurvivorSpecificKeybinds
{
    public class SurvivorSpecificKeybindsSelectorController : MonoBehaviour
    {
        /// <summary>
        /// Extra height added below the grid's computed size.
        /// </summary>
        public float extraPadding = 10;
        public SurvivorSpecificKeybindsController survivorSpecificInputsController;
        public GridLayoutGroup gridLayoutGroup;
        public Transform survivorIconsHolder;
        public GameObject survivorIconButtonPrefab;
        private LayoutElement layoutElement;
        private bool init = false;
        public void Awake()
        {
            
            if (!survivorSpecificInputsController)
                survivorSpecificInputsController = SurvivorSpecificKeybindsController.instance;
            // The height is set on the parent's LayoutElement; without one, UpdateHeight does
            // nothing.
            layoutElement = transform.parent.GetComponent<LayoutElement>();
            if (survivorIconButtonPrefab && survivorIconsHolder && RoR2Application.loadFinished)
            {
                if (init) return;
                init = true;
                // Survivors with no def, no body prefab or no CharacterBody are skipped and get no
                // button.
                for (int i = 0; i < SurvivorCatalog.survivorCount; i++)
                {
                    SurvivorDef survivorDef = SurvivorCatalog.survivorDefs[i];
                    if (!survivorDef) continue;
                    GameObject bodyPrefab = survivorDef.bodyPrefab;
                    if (!bodyPrefab) continue;
                    CharacterBody characterBody = bodyPrefab.GetComponent<CharacterBody>();
                    if (!characterBody) continue;
                    GameObject survivorIconButton = Object.Instantiate(survivorIconButtonPrefab, survivorIconsHolder);
                    SurvivorSpecificKeybindsButtonController survivorIconButtonController = survivorIconButton.GetComponent<SurvivorSpecificKeybindsButtonController>();
                    // A body really named DefaultDefaultDefault would share the default button's
                    // sentinel name, so the code only logs a warning about it.
                    if (bodyPrefab.name == "DefaultDefaultDefault")
                        SurvivorSpecificKeybindsPlugin.instance.Logger.LogWarning("Some individual decided to name their survivor body `DefaultDefaultDefault`. Expect issues");
                    survivorIconButtonController.bodyName = bodyPrefab.name;
                    if (survivorIconButtonController.rawImage)
                        survivorIconButtonController.rawImage.texture = characterBody.portraitIcon;
                    survivorIconButton.SetActive(true);
                }

                survivorIconButtonPrefab.SetActive(true);
                // During a run the selector still builds its buttons but then hides itself.
                if (Run.instance)
                    gameObject.SetActive(false);
            }
        }

        public void Update()
        {
            UpdateHeight();
        }
        public void UpdateHeight()
        {
            // Nothing is resized without a layout element or grid, and with no active children the
            // last height is kept.
            if (!layoutElement || !gridLayoutGroup) return;

            int count = 0;
            foreach (Transform child in gridLayoutGroup.transform)
            {
                if (child.gameObject.activeSelf) count++;
            }

            if (count == 0) return;

            int columns = 1;
            if (gridLayoutGroup.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                columns = Mathf.Max(1, gridLayoutGroup.constraintCount);
            }
            else
            {
                float width = gridLayoutGroup.transform.GetComponent<RectTransform>().rect.width;
                float cellWidth = gridLayoutGroup.cellSize.x + gridLayoutGroup.spacing.x;
                // Counts the columns that fit. For example, a width of 500, padding 10 on each
                // side, spacing 5 and a cell width of 90 give (500 − 20 + 5) / 95 ≈ 5.1, which
                // floors to 5 columns. Adding one spacing back allows for no gap after the last
                // column: 5×90 + 4×5 = 470 fits in 480.
                columns = Mathf.Max(1, Mathf.FloorToInt((width - gridLayoutGroup.padding.left - gridLayoutGroup.padding.right + gridLayoutGroup.spacing.x) / cellWidth));
            }

            int rows = Mathf.CeilToInt(count / (float)columns);
            // Continuing the example, 12 buttons need ceil(12 / 5) = 3 rows. With top and bottom
            // padding of 10 each and a cell height of 90, the height is 20 + 270 + 2×5 + 10 = 310.
            float height = gridLayoutGroup.padding.top + gridLayoutGroup.padding.bottom + (rows * gridLayoutGroup.cellSize.y) + ((rows - 1) * gridLayoutGroup.spacing.y) + extraPadding;

            layoutElement.preferredHeight = height;
            layoutElement.minHeight = height;
            // Rebuilds the layout immediately so the new height takes effect this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        }
    }
}
