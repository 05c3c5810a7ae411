/*
 * Shows a hazard's countdown, danger and hit chance in a box anchored to the hazard's tile. Init
 * binds the hazard and fills the fields. The setters only mark needUpdate, and Update then applies
 * the delay and next-action visibility once per change rather than every frame.
 */
using System.Linq;
using Renrovio.CoolerTween;
using TMPro;
using UnityEngine;
using static Utils;

public class HazardInfoBox : AnchoredUI
{
    public Hazard hazard;

    public bool needUpdate;
    public bool isHovered;
    public GameObject delay;
    public TMP_Text delayText;
    public TMP_Text precisionText;
    public GameObject nextAction;
    public GameObject attackAction;
    public GameObject castAction;

    public Renrovio.CoolTween.Tween<Vector3> nextActionTween;
    public void Init(Hazard h)
    {
        hazard = h;
        this.AnchorToTile(this, hazard.tile);
        SetDelay();
        SetNextAction();
        gameObject.SetActive(true);
    }
    public void Disable()
    {
        gameObject.SetActive(false);
    }
    public void SetDelay()
    {
        if (hazard == null)
            return;
        if (hazard.delayedTrigger == null)
        {
            // With no delayed trigger, the next-action tween stops and the countdown text keeps
            // its old value.
            nextActionTween.enabled = false;
            SetForUpdate();
            return;
        }
        delayText.text = hazard.delayedTrigger.delay.ToString();
        nextActionTween.enabled = true;
        SetForUpdate();
    }
    public void SetNextAction()
    {
        if (hazard == null)
            return;
        attackAction?.SetActive(hazard.isDangerous);
        castAction?.SetActive(false);
        precisionText?.gameObject.SetActive(hazard.isDangerous);
        // Aims at the hovered tile when the controls manager reports one in range.
        SetPrecisionPercent(Managers.CONTROLS?.hoveredTileInRange);
        SetForUpdate();
    }
    public void SetPrecisionPercent(Tile targetTile)
    {
        // With no hovered tile in range, precision is measured against the hero's tile.
        if (targetTile == null)
            targetTile = Managers.HERO?.tile;
        int precision = GetPrecision(targetTile);
        precisionText.text = $"{precision}%";
        precisionText.color = Utils.GetColor(Managers.U.data.enemyPrecisionColors, precision);
    }
    /// <summary>
    /// All-or-nothing: the result is 100 only when a delayed trigger exists and the target tile
    /// lies in the hazard's area, otherwise 0. For example, a hero standing outside the area sees
    /// 0%.
    /// </summary>
    public int GetPrecision(Tile targetTile)
    {
        if (hazard.delayedTrigger == null)
            return 0;
        if (!hazard.GetHazardAOE().Any(t => t == targetTile))
            return 0;
        return 100;
    }
    public void SetIsHovered(bool active)
    {
        isHovered = active;
        SetForUpdate();
    }
    public void SetForUpdate()
    {
        needUpdate = true;
    }
    public override void Update()
    {
        base.Update();
        if (!needUpdate)
            return;
        UpdateDelay();

        needUpdate = false;
    }
    public void UpdateDelay()
    {
        delay.SetActive(DisplayDelay());
        nextAction.SetActive(DisplayAction());
    }
    public bool DisplayDelay()
    {
        // The number shows only while turnDelays is above 1, so at 1 the action icon appears
        // without a countdown.
        return hazard.delayedTrigger != null && hazard.turnDelays > 1;
    }
    public bool DisplayAction()
    {
        return hazard.delayedTrigger != null;
    }
}
