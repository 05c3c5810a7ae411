using WelriNia.InputControl;
using UnityEngine;

/// <summary>
/// Click, submit and cancel all advance the dialogue; a missing UI manager or dialogue holder turns
/// them into no-ops.
/// </summary>
public class InputsDialogue : InputLayer
{
    public override void Click()
    {
        Managers.UI?.dialogueHolder?.Pass();
    }


    public override void Submit()
    {
        Managers.UI?.dialogueHolder?.Pass();
    }


    public override void Cancel()
    {
        Managers.UI?.dialogueHolder?.Pass();
    }

}
