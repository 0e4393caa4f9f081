/*
 * Shows one crosshair pip per live sticky bomb, up to six. Awake finds six child objects of the
 * HUD element by name and stores them in static fields. Each frame, Update reads the bomb count
 * from the StickyBombController on the body the HUD element targets, turns on pips 1 up to that
 * count and turns the rest off. Because the pip references and the count are static, every
 * instance shares them, and the last instance to wake sets them.
 */
using UnityEngine;
using RoR2.UI;
using RoR2;
namespace Bomber
{
    class BomberCrosshairController : MonoBehaviour
    {
        /// <summary>
        /// Holds the count read in the latest Update. It is a float because BombCount returns one.
        /// </summary>
        internal static float bombStacks;
        internal static GameObject crosshairStack1;
        internal static GameObject crosshairStack2;
        internal static GameObject crosshairStack3;
        internal static GameObject crosshairStack4;
        internal static GameObject crosshairStack5;
        internal static GameObject crosshairStack6;
        public HudElement hudElement { get; private set; }
        private void Awake()
        {
            this.hudElement = base.GetComponent<HudElement>();
            // Find returns null when a child is missing or renamed, and reading .gameObject then
            // throws. The prefab must hold all six children under these exact names.
            BomberCrosshairController.crosshairStack1 = base.gameObject.transform.Find("BomberCrosshairStack1").gameObject;
            BomberCrosshairController.crosshairStack2 = base.gameObject.transform.Find("BomberCrosshairStack2").gameObject;
            BomberCrosshairController.crosshairStack3 = base.gameObject.transform.Find("BomberCrosshairStack3").gameObject;
            BomberCrosshairController.crosshairStack4 = base.gameObject.transform.Find("BomberCrosshairStack4").gameObject;
            BomberCrosshairController.crosshairStack5 = base.gameObject.transform.Find("BomberCrosshairStack5").gameObject;
            BomberCrosshairController.crosshairStack6 = base.gameObject.transform.Find("BomberCrosshairStack6").gameObject;
        }
        private void ChangeColor()
        {

        }
        private void Update()
        {
            // Needs a target body that carries a StickyBombController. Without either one, this
            // call throws every frame.
            BomberCrosshairController.bombStacks = this.hudElement.targetCharacterBody.GetComponent<StickyBombController>().BombCount();


            // Pip n is shown when the count is at least n. A count of 4 shows pips 1 to 4 and
            // hides 5 and 6, and any count above six leaves all six on.
            if (BomberCrosshairController.bombStacks >= 1)
            {
                crosshairStack1.SetActive(true);
            }
            else
            {
                crosshairStack1.SetActive(false);
            }

            if (BomberCrosshairController.bombStacks >= 2)
            {
                crosshairStack2.SetActive(true);
            }
            else
            {
                crosshairStack2.SetActive(false);
            }

            if (BomberCrosshairController.bombStacks >= 3)
            {
                crosshairStack3.SetActive(true);
            }
            else
            {
                crosshairStack3.SetActive(false);
            }

            if (BomberCrosshairController.bombStacks >= 4)
            {
                crosshairStack4.SetActive(true);
            }
            else
            {
                crosshairStack4.SetActive(false);
            }

            if (BomberCrosshairController.bombStacks >= 5)
            {
                crosshairStack5.SetActive(true);
            }
            else
            {
                crosshairStack5.SetActive(false);
            }

            if (BomberCrosshairController.bombStacks >= 6)
            {
                crosshairStack6.SetActive(true);
            }
            else
            {
                crosshairStack6.SetActive(false);
            }
        }
    }
}
