using WelriNia.InputControl;
using UnityEngine;
using Renrovio.CoolUtils;

/// <summary>
/// The first selected control is always the first power card's button, and the power cards list
/// must be non-empty.
/// </summary>
public class InputsPowerSelect : InputLayer
{
    public override GameObject GetFirstSelected()
    {
        return Managers.UI.powerCards.Get(0).button.gameObject;
    }

    public override CanvasGroup GetCanvasGroup()
    {
        return Managers.UI.powersCanvasGroup;
    }
}
