/*
 * Credits layer. Holding click or submit runs the credits fast until release, and Cancel or Escape
 * ends them. Menu, ViewBuild and Cheat are disabled.
 */
using Renrovio;
using UnityEngine;
using UnityEngine.Events;


public class InputsCredits : InputLayer
{
    #region unityEvents
    
        public override void Menu() {}
        public override void ViewBuild() {}
        public override void Cheat() {}

        public override void Click()
        {
            Managers.CREDITS.fastCredits = true;
        }
        public override void ClickUp()
        {
            Managers.CREDITS.fastCredits = false;
        }
        
        
        public override void Submit()
        {
            // Submit mirrors the mouse button, so keyboard and gamepad can also hold for fast
            // credits.
            Click();
        }
        public override void SubmitUp()
        {
            ClickUp();
        }
        public override void Cancel()
        {
            Managers.CREDITS.Finish();
        }
        public override void Escape()
        {
            Cancel();
        }

    #endregion
}
