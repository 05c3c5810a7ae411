/*
 * Slides a demo end screen in from above and back out, pausing the game and enabling the UI prompt
 * input layer while it is open. The open flag makes repeated Open or Close calls do nothing, so
 * pause and resume requests stay paired. Closing also leaves the current room through the portal
 * manager. The wishlist and Discord buttons go to the UI manager and to the configured server URL.
 */
using DG.Tweening;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Renrovio.CoolerTween.TweenXtensions;
using static Renrovio.CoolUtils.MathUtils;
using static Utils;

public class DemoEndScreen : MonoBehaviour
{
    [Header("Externals")]

    public bool editState;

    public bool open;
    public float originalPositionY;

    public GameObject holder;
    public CanvasGroup canvasGroup;

    public RawImage wishlistFX;
    public void Start()
    {
        // Records the resting height before pushing the holder 1100 units up. Open tweens back to
        // this value and Close moves up 1100 again, so the two offsets must match.
        originalPositionY = holder.transform.localPosition.y;
        holder.transform.localPosition += Vector3.up * 1100;
    }
    public void Open()
    {
        if (open)
            return;
        open = true;
        Managers.L.RequestPause();
        Managers.INPUT.SetLayerActive(InputManager.Layer.UIPrompt, true);

        holder.SetActive(true);
        holder.MoveLocalYTo(originalPositionY, 0.5f, Style.OutExpo);
        Managers.CAM.SetCardPostProcessWeightTo(1, 0.3f);
        holder.TweenAlphaTo(1, 0.5f, Style.InExpo);
    }
    public void Close()
    {
        if (!open)
            return;
        open = false;
        holder.MoveLocalYBy(1100, 0.5f, Style.OutExpo).ThenDisable(holder);
        canvasGroup.TweenAlphaTo(0, 0.5f, Style.OutBack);

        Managers.L.RequestResume(false);
        Managers.INPUT.SetLayerActive(InputManager.Layer.UIPrompt, false);
        Managers.CAM.SetCardPostProcessWeightTo(0, 0.3f);
        Managers.PORTALS.LeaveRoom();
    }
    public void Resume()
    {
        Close();
    }
    public void ActivateWishlistFX()
    {
        wishlistFX.material.TweenMaterialParamTo("_isActive", 1, 0.5f);
    }
    public void DeactivateWishlistFX()
    {
        wishlistFX.material.TweenMaterialParamTo("_isActive", 0, 0.5f);
    }
    public void AddToWishlist()
    {
        Managers.UI.AddToWishlist();
    }
    public void OpenDiscordInvite()
    {
        Application.OpenURL(Managers.S.buildData.gameConfig.metaData.discordServerUrl);
    }
}
