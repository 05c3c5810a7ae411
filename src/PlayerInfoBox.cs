/*
 * Shows the player's status icons anchored to the hero's unit. Start binds the box to
 * Managers.HERO.player and registers it on player.infoBox. UpdateIcons then toggles three icons
 * from the unit's flags.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Renrovio.CoolUtils;
using Renrovio.CoolerTween;
using TMPro;
using MoreMountains.Tools;

public class PlayerInfoBox : AnchoredUI
{
    public GameObject bullsEye;
    public GameObject evasive;
    public GameObject iceShield;

    public void Start()
    {
        Init(Managers.HERO.player);
    }

    public void Init(UnitControllerPlayer player)
    {
        this.AnchorToUnit(this, player.unit);
        player.infoBox = this;
        gameObject.SetActive(true);
    }

    public void UpdateIcons()
    {
        // The bull's-eye also shows while the unit awaits input with a positive precision bonus. A
        // null attack makes that comparison false.
        bullsEye.SetActive(unit.bullsEye || (unit.attack?.bullsEyePrecisionBonus > 0 && unit.turnState == Unit.TurnState.AWAITING_INPUTS));
        evasive.SetActive(unit.evasive);
        // The ice shield icon needs both the iced and the protected flag.
        iceShield.SetActive(unit.isIceShielded && unit.isProtected);
    }
}
