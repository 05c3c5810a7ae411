/*
 * Slides a merchant panel in and out and handles the scene around it. Start stores the panel's
 * resting Y and then, in play mode, lifts the panel 1100 units. Open tweens it back down to that Y
 * while fading it in, after RequestPause, the merchant camera transition and hiding the NPC UI;
 * the HUD is hidden half a second later. Close reverses this with the same 1100 offset, then after
 * one second steps the hero one tile left and calls RequestResume. The open flag makes repeated
 * Open or Close calls do nothing.
 */
using DG.Tweening;
using Febucci.UI;
using FMODUnity;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ExecuteAlways makes Start and Update run in the editor too, so the panel is scrolled outside
/// play mode as well; the off-screen shift in Start is applied only in play mode.
/// </summary>
[ExecuteAlways]
public class PowerMerchant : MonoBehaviour
{
    public bool editState;
    [FoldoutGroup("State", false), GUIColor("status")] public bool open;
    [FoldoutGroup("State")] public float originalPositionY;

    [FoldoutGroup("References"), Required, ChildGameObjectsOnly] public GameObject holder;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly] public CanvasGroup canvasGroup;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly] public PowerCard closeupCard;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly] public TMP_Text flavorText;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly] public Transform cardCatergoryHolder;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly] public Scrollbar scrollbar;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly] public Camera merchantCamera;

    [FoldoutGroup("Pool"), AssetsOnly, Required] public CardCategory cardCategoryPrefab;

    public void Start()
    {
        originalPositionY = holder.transform.localPosition.y;
        if (!Application.isPlaying)
        {
            return;
        }
        holder.transform.localPosition += Vector3.up * 1100;
    }

    public void Update()
    {
        if (holder.activeInHierarchy)
        {
            // One wheel notch (delta 1) moves the bar by 0.1: for example, 0.95 becomes 1.05 and
            // Clamp01 limits it to 1. This only runs while the holder is active.
            scrollbar.value = (scrollbar.value + Input.mouseScrollDelta.y * 0.1f).Clamp01();
        }
    }

    [ButtonGroup("Open/Close"), Button("Open")]
    public void Open()
    {
        if (open)
        {
            return;
        }

        open = true;
        Managers.L.RequestPause();

        Managers.UI.OnMerchantEnter.Invoke();
        Managers.CAM.TransitionToMerchant(merchantCamera);
        this.Wait(0.5f, () => Managers.UI.hUD.Hide());
        Managers.UI.NPCUIHolder.SetActive(false);

        holder.SetActive(true);
        holder.MoveLocalYTo(originalPositionY, 0.5f, Style.EaseOut);
        canvasGroup.TweenAlphaTo(1f, 0.5f, Style.Linear);

        CreateCardIcons();
        scrollbar.value = 1;
        // Passing null hides the closeup card until a power is given.
        SetUpCardCloseup(null);
    }

    [ButtonGroup("Open/Close"), Button("Close")]
    public void Close()
    {
        if (!open)
        {
            return;
        }

        open = false;

        Managers.UI.OnMerchantExit.Invoke();
        Managers.CAM.TransitionBack();
        // ThenDisable turns the holder off after the slide, which also stops the wheel scrolling
        // in Update.
        holder.MoveLocalYTo(originalPositionY + 1100, 0.5f, Style.EaseIn).ThenDisable(holder);
        Managers.UI.NPCUIHolder.SetActive(true);
        canvasGroup.TweenAlphaTo(0f, 0.5f, Style.Linear);

        this.Wait(0.5f, () => Managers.UI.hUD.Show());
        this.Wait(1f, () =>
        {
        	// With the hero on (5, 3) the path is (5, 3) then (4, 3). The move waits one more
        	// frame, so RequestResume runs before it starts.
        	var oneTileLeft = new System.Collections.Generic.List<Tile> { Managers.HERO.tile, Managers.B.grid.Get(Managers.HERO.tile.pos + Vector2Int.left) };
            this.WaitOneFrame(() => Managers.HERO.MoveAlongPath(oneTileLeft, true));
            Managers.L.RequestResume();
        });
    }

    public void CreateCardIcons()
    {
        cardCatergoryHolder.Children().Destroy();
    }

    public void SetUpCardCloseup(Power power, bool isNew = false)
    {
        closeupCard.gameObject.SetActive(power != null);
    }
}
