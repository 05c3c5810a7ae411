/*
 * Shop screen that lists powers in locked, for-sale and owned categories and handles hovering,
 * buying and equipping them. SetData loads a MerchantData and three power lists, then rebuilds the
 * categories. Each category registers itself here and fills its own item grid. Open and Close pass
 * through a UIPanel and raise both this component's events and the current data's matching events.
 * Buying pays the price, marks the item owned, activates its power and saves. Equipping swaps
 * which owned item is marked equipped.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static UniversalMerchantItem;

public class UniversalMerchant : MonoBehaviour
{
    public bool editState;
    public UnityEvent OnOpen,
        OnClose,
        OnHoverItem,
        OnTryBuyLocked,
        OnTryBuyTooExpensive;
    public UnityEvent<UniversalMerchantItem> OnBuy;
    public UnityEvent OnEquip;

    [HideIf("@editCurrentData")]
    public MerchantData defaultData;
    [Button("Toggle currentData edit", ButtonSizes.Small)]
    public bool editCurrentData;
    [ShowIf("@editCurrentData")]
    public MerchantData currentData;

    [ShowIf("@editState")]
    public List<UniversalMerchantCategory> categories;
    [ShowIf("@editState")]
    public List<Power> forSalePowers, ownedPowers, lockedPowers;
    /// <summary>
    /// Each lookup searches the category list, and it is null when no category of that type exists.
    /// </summary>
    [ShowIf("@editState")]
    public UniversalMerchantCategory lockedCategory => GetCategory(UniversalMerchantItem.State.Locked);
    [ShowIf("@editState")]
    public UniversalMerchantCategory forSaleCategory => GetCategory(UniversalMerchantItem.State.ForSale);
    [ShowIf("@editState")]
    public UniversalMerchantCategory ownedCategory => GetCategory(UniversalMerchantItem.State.Owned);
    public UniversalMerchantCategory GetCategory(UniversalMerchantItem.State state)
        => categories.FirstOrDefault(c => c.data.type == state);
    /// <summary>
    /// Builds a new flattened list from all categories on every read.
    /// </summary>
    [ShowIf("@editState")]
    public List<UniversalMerchantItem> items => categories.SelectMany(category => category.items).ToList();
    public UniversalMerchantItem GetItem(Power power) => items.FirstOrDefault(item => item.power == power);
    [ShowIf("@editState")]
    public UniversalMerchantItem hoveredItem;
    [ShowIf("@editState")]
    public UniversalMerchantItem equippedItem;

    public UIPanel uiPanel;
    public Transform categoryHolder;
    public TMP_Text title;
    public GameObject closeUpPanel;
    public Image closeUpIcon;
    public TMP_Text closeUpTitle, closeUpSubtitle;
    public Image closeUpSeparator;
    public TMP_Text closeUpDescription;

    /// <summary>
    /// Gives the button of the hovered item, or else the first item's button, or null when there
    /// are no items.
    /// </summary>
    public GameObject GetSelected()
    {
        if (hoveredItem != null)
            return hoveredItem.activeButton;
        if (items.FirstOrDefault() == null)
            return null;
        return items.FirstOrDefault()?.activeButton;
    }

    public Sprite lockSprite;
    public UniversalMerchantCategory categoryPrefab;

    /// <summary>
    /// The order matters: default categories must be merged before UpdateCategories builds from
    /// currentData. The power lists must be set before it too, because UpdateCategories fills the
    /// items at its end.
    /// </summary>
    public void SetData(MerchantData data, List<Power> locked, List<Power> forSale, List<Power> owned)
    {
        currentData = data;
        AddDefaultCategories();
        lockedPowers = locked;
        forSalePowers = forSale;
        ownedPowers = owned;
        title.text = Utils.Format(currentData.title.GetLocalizedString());
        UpdateCategories();
        equippedItem = null;
    }
    /// <summary>
    /// Adds default categories for types the current data lacks, writing into
    /// currentData.categories itself, so those entries stay on that data asset.
    /// </summary>
    public void AddDefaultCategories()
    {
        defaultData.categories.ForEach(catData =>
        {
            if (currentData.categories.Any(category => category.type == catData.type)) return;
            currentData.categories.Add(catData);
        });
    }
    public void UpdateCategories()
    {
        // The list is refilled by each new category's Init, which adds itself to the merchant.
        categories.Clear();
        categoryHolder?.DestroyChildren();
        currentData.categories.ForEach(category =>
        {
            Instantiate(categoryPrefab, categoryHolder).Init(category);
        });
        UpdateItems();
    }
    public void UpdateItems()
    {
        lockedCategory?.UpdateItems(lockedPowers);
        forSaleCategory?.UpdateItems(forSalePowers);
        ownedCategory?.UpdateItems(ownedPowers);
    }

    /// <summary>
    /// Ignore keeps UIPanel from applying post-processing or hiding the HUD. The combat input layer
    /// is switched off after 0.5 s, once the panel's 0.25 s transition has passed.
    /// </summary>
    public void Open()
    {
        uiPanel.Open(UIPanel.PostProcessBehavior.Ignore);

        Managers.UI.hUD.bottomLeftHUD.MoveLocalTo(Managers.UI.hUD.leftHUDOriginPosition, 0.5f, Renrovio.CoolerTween.Style.OutBack);
        OnOpen.Invoke();
        currentData.OnOpen.Invoke();
        closeUpPanel.SetActive(false);
        this.Wait(0.5f, new(() =>
        {
            Managers.INPUT.SetLayerActive(InputManager.Layer.Combat, false);
        }));
    }

    public void Close()
    {
        uiPanel.Close();
        OnClose.Invoke();
        currentData.OnClose.Invoke();
        // The hero walks only after a 0.5 s delay, once the panel has faded out.
        this.Wait(0.5f, MoveHero);
    }

    public void MoveHero()
    {

        // Builds a two-tile path from the hero's tile to the tile at heroMovementOnClose from it.
        List<Tile> tilePath = new()
        {
            Managers.HERO.tile,
            Managers.B.grid.Get(Managers.HERO.tile.pos + currentData.heroMovementOnClose)
        };
        Managers.HERO.MoveAlongPath(tilePath, true);
    }

    public void HoverItem(UniversalMerchantItem item)
    {
        hoveredItem = item;
        // A hover over nothing, or over an item with no power, hides the close-up panel.
        var isItem = item != null && item.power != null;
        closeUpPanel.SetActive(isItem);
        if (isItem)
            InitCloseupPanel(item);
    }
    public void InitCloseupPanel(UniversalMerchantItem item)
    {
        if (item.power == null)
            return;
        SetCloseupPanelVisuals(item);
        OnHoverItem.Invoke();
        currentData.OnHoverItem.Invoke();
    }
    public void SetCloseupPanelVisuals(UniversalMerchantItem item)
    {
        // Locked items show the lock sprite instead of the power's icon, but their name and text
        // are still shown.
        closeUpIcon.sprite = item.state == State.Locked ? lockSprite : item.power.bigIcon;
        closeUpTitle.text = item.power.displayName;
        closeUpSubtitle.text = item.GetSubtitle();
        closeUpSubtitle.color = Managers.B.data.GetRarityData(item.quality, item.power).color;
        closeUpSeparator.color = Managers.B.data.GetRarityData(item.quality, item.power).color;
        closeUpDescription.text = item.GetDescription();
    }

    public void TryBuyLocked()
    {
        OnTryBuyLocked.Invoke();
        currentData.OnTryBuyLocked.Invoke();
    }
    public void TryBuyCantAfford()
    {
        OnTryBuyTooExpensive.Invoke();
        currentData.OnTryBuyTooExpensive.Invoke();
    }

    /// <summary>
    /// Buy does not test CanAfford or the item's state itself, so Pay runs against whatever balance
    /// is held.
    /// </summary>
    public void Buy(UniversalMerchantItem item)
    {
        item.price.Pay();
        item.SetOwned();
        // Every category refreshes, because paying can change which prices the player can still
        // afford.
        categories.ForEach(category => category.UpdateItemVisuals());
        item.power.ActivateWithQuality(item.quality);
        Managers.HERO?.OnBuyItem.Invoke();
        // Skins get no reward effect at the hero's chest.
        if (item.power.type != Power.Type.Skin)
            Instantiate(Managers.U.powerData.RewardBuffGenericFX, Managers.HERO.chest, Quaternion.identity, Managers.B.VFXHolder);
        if (currentData.onBuyIncreaseAchievement != Achievements.Type.NONE)
            Managers.S.IncrementAchievement(currentData.onBuyIncreaseAchievement);
        Managers.S.Save();
        OnBuy.Invoke(item);
        currentData.OnBuy.Invoke();
    }
    public void EquipItem(UniversalMerchantItem newEquipped)
    {
        OnEquip.Invoke();
        if (newEquipped.power.type == Power.Type.Skin)
            Managers.HERO?.OnSkinEquip.Invoke();
        currentData.OnEquip.Invoke();
        // The previously equipped item returns to Owned before the new one is marked Equipped, so
        // at most one item here shows as equipped.
        equippedItem?.SetOwned();
        equippedItem = newEquipped;
        equippedItem.SetEquipped();
        equippedItem.power.Equip();
        equippedItem.SelectActiveButton();
    }
}
