using WelriNia.InputControl;
using UnityEngine;

/// <summary>
/// Holding any of click, submit, cancel or escape starts a cutscene skip, and releasing it cancels
/// the skip.
/// </summary>
public class InputsCutscene : InputLayer
{
    public override void Menu() {}

    public override void ViewBuild() {}
    #region Cheat

    public override void Cheat()
    {
        
    }

   
    #endregion Cheat

    public override void Click()
    {
        Managers.CUTSCENE.StartSkip();
    }

    public override void ClickUp()
    {
        Managers.CUTSCENE.CancelSkip();
    }


    /// <summary>
    /// Submit, cancel and escape route through Click and ClickUp so every button press and release
    /// maps to the same skip.
    /// </summary>
    public override void Submit()
    {
        Click();
    }

    public override void SubmitUp()
    {
        ClickUp();
    }

    public override void Cancel()
    {
        Click();
    }

    public override void CancelUp()
    {
        ClickUp();
    }

    public override void Escape()
    {
        Click();
    }

    public override void EscapeUp()
    {
        ClickUp();
    }


}
