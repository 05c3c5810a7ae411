/*
 * Shows one hero stat as an icon plus a value and drives the shared HUD tooltip. Hovering turns on
 * Managers.UI.hUD.statToolTip and fills it with the stat's name and description; leaving hides it.
 * ReloadStats reads the value text from the hero, and OnStatChanged picks the sprite for stat.
 */
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatIcon : MonoBehaviour
{
    public UnitStats.Name stat;

    public Sprite moveSpeedSprite;
    public Sprite precisionSprite;
    public Sprite damageSprite;
    public Sprite evasionSprite;
    public Sprite critSprite;

    [FoldoutGroup("References"), Required]
    public Image icon;
    [FoldoutGroup("References"), Required]
    public TMP_Text text;
    [FoldoutGroup("References"), Required]
    public Selectable selectable;

    public void OnHoverEnter()
    {
		Managers.UI.hUD.statToolTip.gameObject.SetActive(true);
		Managers.UI.hUD.statToolTip.SetContent(UnitStats.StatToString(this.stat), UnitStats.GetDescription(this.stat));
    }

    public void OnHoverExit()
    {
		Managers.UI.hUD.statToolTip.gameObject.SetActive(false);
    }

    public void ReloadStats()
    {
        // The text only changes when this is called again.
        text.text = Managers.HERO.GetCurrentStatValue(stat);
    }
    
    public void OnStatChanged()
    {
        // Any stat other than the five listed gets a null sprite.
        icon.sprite = stat == UnitStats.Name.MoveSpeed ? moveSpeedSprite
                    : stat == UnitStats.Name.Precision ? precisionSprite
                    : stat == UnitStats.Name.Damage ? damageSprite
                    : stat == UnitStats.Name.Evasion ? evasionSprite
                    : stat == UnitStats.Name.Crit ? critSprite
                    : null;
    }
}
