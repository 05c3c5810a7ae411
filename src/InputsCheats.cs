/*
 * Input layer for the cheat menu. Cancel and Escape close the custom cheats panel first, then the
 * whole menu. Menu and ViewBuild do nothing here. Focus goes to the first Selectable in whichever
 * panel is showing.
 */
using UnityEngine;

public class InputsCheats : InputLayer
{
    #region UnityEvents

        public override void Cancel()
        {
            if (Managers.UI.cheatMenu.customCheatsPanel.activeSelf)
            {
                Managers.UI.cheatMenu.CloseCustomCheats();
            }
            else
            {
                Managers.UI.cheatMenu.ToggleCheatsPanel(false);
            }
        }
        
        /// <summary>
        /// Escape is routed to Cancel, so it never opens the pause menu while cheats are open.
        /// </summary>
        public override void Escape()
        {
            Cancel();
        }

        public override void Menu() {}

        public override void ViewBuild() {}

    #endregion

    #region pass

        public override CanvasGroup GetCanvasGroup()
        {
            return Managers.UI?.cheatMenu?.canvasGroup;
        }

        public override GameObject GetFirstSelected()
        {
            // The default panel wins when it is active. Otherwise the custom panel is used.
            var panel = Managers.UI.cheatMenu.defaultCheatsPanel.activeSelf ? Managers.UI.cheatMenu.defaultCheatsPanel : Managers.UI.cheatMenu.customCheatsPanel;
            return panel.GetComponentInChildren<UnityEngine.UI.Selectable>().gameObject;
        }
    #endregion
}
