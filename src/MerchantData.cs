/*
 * Asset that configures one merchant screen: its title, its category list, the achievement raised
 * on purchase and the hero step taken after closing. UniversalMerchant raises these events
 * alongside its own. Missing categories are filled in from the merchant's default data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

[CreateAssetMenu(menuName = "Day of the Shell/UI.UniversalMerchant/MerchantData", order = -100)]
public class MerchantData : ScriptableObject
{
    public UnityEvent OnOpen,
        OnClose,
        OnHoverItem,
        OnTryBuyLocked,
        OnTryBuyTooExpensive,
        OnBuy,
        OnEquip;
    public LocalizedString title;
    /// <summary>
    /// Tile offset added to the hero's tile to choose where the hero walks after the merchant
    /// closes.
    /// </summary>
    public Vector2Int heroMovementOnClose;
    public Achievements.Type
        onBuyIncreaseAchievement;
    /// <summary>
    /// UniversalMerchant looks up categories by type and takes the first match, so a second entry
    /// with the same type is not used for item lists.
    /// </summary>
    public List<Category> categories;

    [Serializable]
    public class Category
    {
        public UniversalMerchantItem.State type;
        private bool invalidType => type != UniversalMerchantItem.State.Locked
                            && type != UniversalMerchantItem.State.ForSale
                            && type != UniversalMerchantItem.State.Owned;
        public LocalizedString categoryTitle;
        public UniversalMerchantItem itemPrefab;
        /// <summary>
        /// Grid column count, which UniversalMerchantCategory also divides the cell size by.
        /// </summary>
        [Range(3,6)]
        public int itemsPerLine = 4;
        public bool allowEquip;
    }

    private bool duplicateCategory =>
        categories.GroupBy(c => c.type)
            .Any(g => g.Count() > 1);
}
