/*
 * A data asset that holds FMOD event references for interface and flow sounds. Components such as
 * HeroSounds, LevelSounds and the merchant, language-button, pop-up, power-icon and input-field
 * sound components read its fields, each through a null-conditional access.
 */
using UnityEngine;
using FMODUnity;

/// <summary>
/// An order of -100 moves this entry up in the asset creation menu, and menuName sets its path
/// there.
/// </summary>
[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/UX UI")]
public class UXUISoundData : ScriptableObject
{
    public EventReference tileHover;
    public EventReference tileHoverError;
    public EventReference tileHoverCoverHalf;
    public EventReference tileHoverCoverFull;
    public EventReference confirmMovement;
    /// <summary>
    /// HeroSounds.PlayersTurnStart plays this one.
    /// </summary>
    public EventReference playersTurnStart;
    /// <summary>
    /// HeroSounds.WaitTurn plays this one.
    /// </summary>
    public EventReference playerWaitTurnSound;
    public EventReference enemyHover;

    public EventReference levelStart;
    /// <summary>
    /// LevelSounds.QuestComplete plays this one on the hero's game object.
    /// </summary>
    public EventReference questComplete;
    public EventReference levelEnd;

    public EventReference pickUpCard;
    public EventReference openPowersMenu;
    public EventReference closePowersMenu;
    public EventReference powerCardFadeIn;
    public EventReference powerCardFadeOut;
    public EventReference hoverPowerCard;
    public EventReference unhoverPowerCard;
    public EventReference clickPowerCard;
    public EventReference powersSkipButtonClick;
    public EventReference powersRerollButtonClick;

    public EventReference merchantMenuOpen;
    public EventReference merchantMenuClose;
    /// <summary>
    /// UIMerchantItemSounds reads the five merchant item references, from this one to
    /// merchantItemOnSkinEquip.
    /// </summary>
    public EventReference merchantItemHover;
    public EventReference merchantItemTryBuyLocked;
    public EventReference merchantItemTryBuyTooExpensive;
    public EventReference merchantItemOnBuySuccessful;
    public EventReference merchantItemOnSkinEquip;

    /// <summary>
    /// LanguageButtonSounds reads the three language-select references.
    /// </summary>
    public EventReference languageSelectHoverEnter;
    public EventReference languageSelectHoverExit;
    public EventReference languageSelectClick;
    public EventReference mainButtonHoverEnter;
    public EventReference mainButtonHoverExit;
    public EventReference mainButtonClick;
    public EventReference mainButtonClickLaunchGame;

    public EventReference tutorialMenuOpen;
    public EventReference tutorialMenuClose;
    public EventReference pauseMenuOpen;
    public EventReference pauseMenuClose;
    public EventReference calamityMenuOpen;
    public EventReference calamityChangeDifficulty;
    public EventReference calamityCancel;
    public EventReference calamityValidate;
    public EventReference genericMenuOpen;
    public EventReference genericMenuClose;
    public EventReference genericMenuTabSwitch;
    public EventReference genericClosingCrossClick;

    /// <summary>
    /// UIPopUpSounds plays the three pop-up references.
    /// </summary>
    public EventReference genericPopUpOpen;
    public EventReference genericPopUpConfirm;
    public EventReference genericPopUpCancel;

    /// <summary>
    /// UIPopUpSounds plays the hover and unhover references.
    /// </summary>
    public EventReference genericButtonHoverSound;
    public EventReference genericButtonUnhoverSound;
    public EventReference genericButtonClick;

    /// <summary>
    /// UIPowerIconSounds plays these two.
    /// </summary>
    public EventReference powerIconHoverSound;
    public EventReference powerIconUnhoverSound;

    public EventReference statIconHoverSound;
    public EventReference statIconUnhoverSound;

    public EventReference DialoguePopUp;
    public EventReference DialogueNext;
    public EventReference DialoguePopOut;
    
    //InputField
    public EventReference genericInputHoverSound;
    /// <summary>
    /// UIInputFieldSounds plays this one, along with the input, checkbox, dropdown and slider
    /// references below.
    /// </summary>
    public EventReference genericInputUnhoverSound;
    /// <summary>
    /// This is played by UIInputFieldSounds.GenericFieldClick, not by button components.
    /// </summary>
    public EventReference genericTextButtonClick;
    public EventReference genericCheckboxCheck;
    public EventReference genericCheckboxUncheck;
    public EventReference genericDropdownOpen;
    public EventReference genericDropdownClose;
    /// <summary>
    /// This plays on every slider change, whatever the value.
    /// </summary>
    public EventReference genericSliderInteract;
}
