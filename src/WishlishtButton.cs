/*
 * Tweens a shader flag on the button's background material over 0.5 s and forwards clicks to the
 * UI manager's wishlist action.
 */
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.UI;

public class WishlishtButton : MonoBehaviour
{

    public RawImage backgroundFX;

    public void SetBackgroundActive(bool active)
    {
        backgroundFX.material.TweenMaterialParamTo("_isActive", active.ToInt(), .5f);
    }
    
    public void AddToWishlist()
    {
        Managers.UI.AddToWishlist();
    }
}
