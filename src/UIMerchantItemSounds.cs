/*
 * Plays merchant item sounds as non-spatial one-shots from a shared UXUISoundData asset. There is
 * one method for each item event: hover, a locked attempt, a too-expensive attempt, a successful
 * purchase and equipping a skin.
 */
using UnityEngine;


public class UIMerchantItemSounds : MonoBehaviour
{
    // Inspector
    public UXUISoundData UXUISounds;
    // Inspector

    public void MerchantItemHover()
    {
        SoundUtils.OneShot(UXUISounds?.merchantItemHover);
    }
    public void MerchantItemTryBuyLocked()
    {
        SoundUtils.OneShot(UXUISounds?.merchantItemTryBuyLocked);
    }
    public void MerchantItemTryBuyTooExpensive()
    {
        SoundUtils.OneShot(UXUISounds?.merchantItemTryBuyTooExpensive);
    }
    public void MerchantItemOnBuySuccessful()
    {
        SoundUtils.OneShot(UXUISounds?.merchantItemOnBuySuccessful);
    }
    public void MerchantItemOnSkinEquip()
    {
        SoundUtils.OneShot(UXUISounds?.merchantItemOnSkinEquip);
    }
}
