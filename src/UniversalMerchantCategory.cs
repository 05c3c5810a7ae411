/*
 * One titled grid of merchant items for a single item state. Init stores its category data,
 * registers the category in the shared merchant's category list and sizes the grid. UpdateItems
 * destroys the current items and creates one item per power from the category's prefab and state.
 * The category hides itself when it has no items.
 */
using System.Collections.Generic;
using Renrovio.CoolUtils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class UniversalMerchantCategory : MonoBehaviour
{
    public MerchantData.Category data;
    public bool editState;
    public List<UniversalMerchantItem> items;

    public UniversalMerchant merchant => Managers.UI.universalMerchant;

    public TMP_Text titleText;
    public GridLayoutGroup itemHolder;

    public void Init(MerchantData.Category catData)
    {
        data = catData;
        name = Utils.Format(data.categoryTitle.GetLocalizedString());
        titleText.text = Utils.Format(data.categoryTitle.GetLocalizedString());
        // This registration is how UniversalMerchant.UpdateCategories refills its cleared list.
        merchant.categories.Add(this);

        SetUpGLG(data.itemsPerLine);
    }

    public void SetUpGLG(int itemsPerLine)
    {
        itemHolder.constraintCount = itemsPerLine;
        // Cells share a fixed 600 by 640 area, so 4 per line gives 150 by 160 cells and 6 per line
        // gives 100 by about 106.7.
        itemHolder.cellSize = new Vector2(600f, 640f) / itemsPerLine;
    }
    public void UpdateItems(List<Power> itemPowers)
    {
        // A missing grid or an empty or null power list still clears the old items. No items are
        // created, and the category then hides itself.
        var powersAreValid = itemHolder != null && itemPowers != null && !itemPowers.IsEmpty();
        items.Clear();
        itemHolder?.DestroyChildren();
        if (powersAreValid)
            itemPowers.ForEach(CreateItem);
        UpdateVisuals();
    }

    public void CreateItem(Power power) => CreateItem(power, false);
    public void CreateItem(Power power, bool locked)
    {
        var itemClone = Instantiate(data.itemPrefab, itemHolder.transform);
        itemClone.Init(power);
        // locked forces the Locked state whatever the category's own type.
        itemClone.SetState(locked ? UniversalMerchantItem.State.Locked : data.type);
        itemClone.allowEquip = data.allowEquip;
        items.Add(itemClone);
    }

    public void UpdateVisuals()
    {
        // Empty categories are hidden entirely. The title text is always turned off here.
        gameObject.SetActive(!items.IsEmpty());
        titleText.gameObject.SetActive(false);
    }

    public void UpdateItemVisuals()
    {
        items.ForEach(i => i.UpdateVisuals());
    }
}
