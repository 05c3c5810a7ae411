using WelriNia.InputControl;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cancel and escape both close the merchant. The scroll rect and canvas group are looked up with
/// null checks, but the first selected control is not.
/// </summary>
public class InputsMerchant : InputLayer
{
    public override void Cancel()
    {
        Managers.UI.universalMerchant.Close();
    }

    public override void Escape()
    {
        Cancel();
    }

    public override GameObject GetFirstSelected()
    {
        return Managers.UI.universalMerchant.GetSelected();
    }

    public override ScrollRect GetScrollRect()
    {
        return Managers.UI?.universalMerchant?.uiPanel?.scrollRect;
    }

    public override CanvasGroup GetCanvasGroup()
    {
        return Managers.UI?.universalMerchant?.uiPanel?.canvasGroup;
    }
}
