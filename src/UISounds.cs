/*
 * Plays user-interface sound effects. Each public method fires one FMOD one-shot from the
 * UXUISoundData asset, with one method for each interaction in the menus, buttons, dialogue, power
 * cards, merchant, tutorial and calamity screens. The methods take no arguments and keep no state,
 * so they can be called in any order and any number of times. Because the asset is read with
 * null-conditional access, a missing asset passes OneShot a null reference instead of throwing
 * here, and SoundUtils decides what happens next.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UISounds : MonoBehaviour
{
    /// <summary>
    /// Shared sound asset read by every method; only PickUpCard also depends on another object.
    /// </summary>
    public UXUISoundData UXUISounds;

    /// <summary>
    /// Hover enter and exit are separate events, so entering and leaving a button can each play its
    /// own sound.
    /// </summary>
    public void MainTitleButtonHoverEnter()
    {
        SoundUtils.OneShot(UXUISounds?.mainButtonHoverEnter);
    }

    public void MainTitleButtonHoverExit()
    {
        SoundUtils.OneShot(UXUISounds?.mainButtonHoverExit);
    }

    public void MainTitleButtonClick()
    {
        SoundUtils.OneShot(UXUISounds?.mainButtonClick);
    }

    public void MainTitleButtonClickLaunchGame()
    {
        SoundUtils.OneShot(UXUISounds?.mainButtonClickLaunchGame);
    }

    public void PauseMenuOpen()
    {
        SoundUtils.OneShot(UXUISounds?.pauseMenuOpen);
    }

    public void PauseMenuClose()
    {
        SoundUtils.OneShot(UXUISounds?.pauseMenuClose);
    }

    public void GenericMenuOpen()
    {
        SoundUtils.OneShot(UXUISounds?.genericMenuOpen);
    }

    public void GenericMenuClose()
    {
        SoundUtils.OneShot(UXUISounds?.genericMenuClose);
    }

    public void GenericMenuTabSwitch()
    {
        SoundUtils.OneShot(UXUISounds?.genericMenuTabSwitch);
    }

    public void GenericClosingCrossClick()
    {
        SoundUtils.OneShot(UXUISounds?.genericClosingCrossClick);
    }

    public void GenericInputHoverSound()
    {
        SoundUtils.OneShot(UXUISounds?.genericInputHoverSound);
    }

    public void GenericInputUnhoverSound()
    {
        SoundUtils.OneShot(UXUISounds?.genericInputUnhoverSound);
    }

    public void GenericFieldClick()
    {
        // Despite the method name, this plays the text-button click event.
        SoundUtils.OneShot(UXUISounds?.genericTextButtonClick);
    }

    public void PopUpOpen()
    {
        SoundUtils.OneShot(UXUISounds?.genericPopUpOpen);
    }

    public void PopUpConfirm()
    {
        SoundUtils.OneShot(UXUISounds?.genericPopUpConfirm);
    }

    public void PopUpCancel()
    {
        SoundUtils.OneShot(UXUISounds?.genericPopUpCancel);
    }

    public void GenericButtonHoverSound()
    {
        SoundUtils.OneShot(UXUISounds?.genericButtonHoverSound);
    }

    public void GenericButtonUnhoverSound()
    {
        SoundUtils.OneShot(UXUISounds?.genericButtonUnhoverSound);
    }

    public void GenericButtonClickSound()
    {
        SoundUtils.OneShot(UXUISounds?.genericButtonClick);
    }

    public void DialoguePopUp()
    {
        SoundUtils.OneShot(UXUISounds?.DialoguePopUp);
    }

    public void DialogueNext()
    {
        SoundUtils.OneShot(UXUISounds?.DialogueNext);
    }

    public void DialoguePopOut()
    {
        SoundUtils.OneShot(UXUISounds?.DialoguePopOut);
    }

    public void PickUpCard()
    {
        // This method also passes the hero's position, so Managers.HERO must be set when it runs;
        // every other method here calls OneShot without a position.
        SoundUtils.OneShot(UXUISounds?.pickUpCard, Managers.HERO.transform.position);
    }

    public void OpenPowersMenu()
    {
        SoundUtils.OneShot(UXUISounds?.openPowersMenu);
    }

    public void ClosePowersMenu()
    {
        SoundUtils.OneShot(UXUISounds?.closePowersMenu);
    }

    public void PowerCardFadeIn()
    {
        SoundUtils.OneShot(UXUISounds?.powerCardFadeIn);
    }

    public void PowerCardFadeOut()
    {
        SoundUtils.OneShot(UXUISounds?.powerCardFadeOut);
    }

    public void HoverPowerCard()
    {
        SoundUtils.OneShot(UXUISounds?.hoverPowerCard);
    }

    public void UnhoverPowerCard()
    {
        SoundUtils.OneShot(UXUISounds?.unhoverPowerCard);
    }

    public void ClickPowerCard()
    {
        SoundUtils.OneShot(UXUISounds?.clickPowerCard);
    }

    /// <summary>
    /// Skip and reroll each use their own click event rather than the generic button click.
    /// </summary>
    public void PowersSkip()
    {
        SoundUtils.OneShot(UXUISounds?.powersSkipButtonClick);
    }

    public void PowersReroll()
    {
        SoundUtils.OneShot(UXUISounds?.powersRerollButtonClick);
    }

    public void MerchantMenuOpen()
    {
        SoundUtils.OneShot(UXUISounds?.merchantMenuOpen);
    }

    public void MerchantMenuClose()
    {
        SoundUtils.OneShot(UXUISounds?.merchantMenuClose);
    }

    public void TutorialMenuOpen()
    {
        SoundUtils.OneShot(UXUISounds?.tutorialMenuOpen);
    }

    public void TutorialMenuClose()
    {
        SoundUtils.OneShot(UXUISounds?.tutorialMenuClose);
    }

    /// <summary>
    /// The calamity screen has distinct sounds for opening, changing difficulty, cancelling and
    /// validating, each played separately.
    /// </summary>
    public void CalamityMenuOpen()
    {
        SoundUtils.OneShot(UXUISounds?.calamityMenuOpen);
    }

    public void CalamityChangeDifficulty()
    {
        SoundUtils.OneShot(UXUISounds?.calamityChangeDifficulty);
    }

    public void CalamityCancel()
    {
        SoundUtils.OneShot(UXUISounds?.calamityCancel);
    }

    public void CalamityValidate()
    {
        SoundUtils.OneShot(UXUISounds?.calamityValidate);
    }
}
