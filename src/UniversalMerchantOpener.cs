/*
 * Builds and runs the shop screens on a shared UniversalMerchant panel: permanent upgrades, skins,
 * weapon upgrades, and a per-run shop whose stock is rolled once per merchant room. The per-run
 * stock lives in forSalePowers, which is also stored in the current run's save as
 * cachedMerchantItems. Restarting the same room reuses that stock instead of rolling new items.
 * Each Open method fills the panel's locked, for-sale and owned categories and then subscribes a
 * buy handler. A one-time close listener removes that handler, so repeated openings do not stack
 * handlers.
 */
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.Utilities;
using static Renrovio.CoolUtils.ListUtils;

public class UniversalMerchantOpener : MonoBehaviour
{
    /// <summary>
    /// Per-run shop entry that keeps the power by its name, so the saved form holds only a string.
    /// It also keeps the rolled price offset and quality, and whether the entry was bought.
    /// </summary>
    [Serializable, TypeRegistryItem]
    public class PowerItemData
    {
        [HideInInspector]
        public string powerName;
        /// <summary>
        /// The getter resolves the name through ToPower on each read. The setter stores null when
        /// given null.
        /// </summary>
        public Power power { get => powerName.ToPower(); set => powerName = value?.name; }

        public bool owned;
        public int priceRandom;
        public Power.PowerQuality quality;

        public PowerItemData(Power power, int priceRandom, Power.PowerQuality quality)
        {
            this.power = power;
            this.priceRandom = priceRandom;
            this.quality = quality;
        }
    }

    /// <summary>
    /// Each mode passes its own MerchantData to merchant.SetData together with its category lists.
    /// </summary>
    public MerchantData upgradeData;
    public MerchantData skinData;
    public MerchantData inrunData;
    public MerchantData weaponData;

    public bool editState = false;

    [Title("Merchant Inrun")]
    public List<PowerItemData> forSalePowers = new();

    [ReadOnly]
    public UniversalMerchant merchant => Managers.UI.universalMerchant;

    public void Start()
    {
        // Clearing saves the empty list into cachedMerchantItems. That list is the same object
        // forSalePowers points to, so the cache check in GenerateInrunPowers then sees nothing and
        // rolls new stock.
        if (Managers.B.enableFight)
        {
            ClearInRunPowers();
        }
        GenerateInrunPowers();
    }

    public void GenerateInrunPowers()
    {
        // Outside a merchant room nothing is rolled and forSalePowers keeps its contents.
        if (Managers.L.GetCurrentRoomType() != ProcDifRoom.Type.Merchant)
        {
            return;
        }

        //doing this to make sure we dont generate the cached one everytime we restart
        var cachedPowers = Managers.S.currentRun.cachedMerchantItems;
        if (cachedPowers != null && cachedPowers.Any())
        {
            forSalePowers = Managers.S.currentRun.cachedMerchantItems;
            return;
        }

        // Each slot gets a pre-rolled price offset and quality. The inRunMerchantItems layout, cut
        // to this many entries, sets how many scrolls, minor powers and mangos are offered.
        var slots = Managers.L.data.baseMerchantSlots + Managers.S.save.extraMerchantSlots;

        var inRunPriceRandom = GenerateList(slots, () => RandomUtils.Random(this, 10, 0, -10));
        var inRunQuality = GenerateList(slots, PowerUtilsPlayer.GetMixedBagPowerQuality);

        int Count(InRunItem.Type type)
        {
            return Managers.L.data.inRunMerchantItems.Take(slots).Count(t => t == type);
        }

        // Both helpers index by how many items have been added so far. An item is consumed from
        // the pre-rolled lists only when a power is actually added, so a null pick reuses the same
        // slot's values.
        Power.PowerQuality CurrentQuality() => inRunQuality[forSalePowers.Count];
        int CurrentPriceRandom() => inRunPriceRandom[forSalePowers.Count];

        forSalePowers = new();
        DelayUtils.For(this, Count(InRunItem.Type.Scroll), () =>
        {
            var power = Managers.L.PickOneScrollOrUpgradable(
                Managers.L.data.GetRandomPool(), CurrentQuality(), forSalePowers.Select(d => d.power).ToList()
            );

            if (power != null)
            {
                // Quality is capped by the levels the power has left. For example, maxLevel 3 with
                // current level 1 leaves 2, so quality is limited to index 1. The cap is written
                // into inRunQuality before CurrentQuality reads it for the new entry.
                if (power.canUpgrade && power.maxLevel > 0)
                {
                    var maxLevel = power.maxLevel - power.GetCurrentLevel();
                    inRunQuality[forSalePowers.Count] = (Power.PowerQuality)Mathf.Min((int)inRunQuality[forSalePowers.Count], maxLevel - 1);
                }

                forSalePowers.Add(new PowerItemData(power, CurrentPriceRandom(), CurrentQuality()));
            }
        });
        DelayUtils.For(this, Count(InRunItem.Type.MinorPower), () =>
        {
            // Passing the powers already listed lets the picker avoid them.
            var power = Managers.L.PickOnePower(
                Managers.L.data.GetRandomPool(), CurrentQuality(), forSalePowers.Select(d => d.power).ToList()
            );

            if (power != null)
            {
                if (power.canUpgrade && power.maxLevel > 0)
                {
                    var maxLevel = power.maxLevel - power.GetCurrentLevel();
                    inRunQuality[forSalePowers.Count] = (Power.PowerQuality)Mathf.Min((int)inRunQuality[forSalePowers.Count], maxLevel - 1);
                }

                forSalePowers.Add(new PowerItemData(power, CurrentPriceRandom(), CurrentQuality()));
            }
        });
        
        // The shuffle runs before mangos are added, so scrolls and minor powers are mixed while
        // mango placement is handled on its own.
        forSalePowers = forSalePowers.Shuffle();

        // Mangos get a zero price offset and Common quality. The insert position is drawn with a
        // bound of the list size capped at 3, which keeps them near the front.
        DelayUtils.For(this, Count(InRunItem.Type.Mango), () => forSalePowers.Insert(
            RandomUtils.Random(this, Mathf.Min(3, forSalePowers.Count)), 
            new PowerItemData(Managers.L.data.mangoPrefab, 0, Power.PowerQuality.Common)
        ));

        SaveCachedItems();
    }

    public void ClearInRunPowers()
    {
        forSalePowers.Clear();
        SaveCachedItems();
    }

    public void SaveCachedItems()
    {
        // This stores a reference, not a copy, so later changes to forSalePowers (owned flags,
        // Clear) show up in the run data when it is next saved.
        Managers.S.currentRun.cachedMerchantItems = forSalePowers;
        Managers.S.Save();
    }

    public List<Power> GetPossiblePowers()
    {
        return Managers.L.data.allMinorPowers.NotUnityNull()
            .Where(p => p.IsRevealed())
            .Where(p => p.CanActivate())
            .Distinct().ToList();
    }

    public List<Power> GetPossibleScrolls()
    {
        // The union merges parchments with currently upgradable powers before filtering, and
        // Distinct drops duplicates.
        return Managers.L.data.allParchments.Union(Managers.L.GetUpgradablePowers())
            .NotUnityNull().Where(p => p.IsRevealed()).Where(p => p.CanActivate())
            .Distinct().ToList();
    }

    public List<Power> GetPossibleUpgrades()
    {
        // A power marked hideInDemo is dropped only when the build is restricted to demo content.
        return Managers.L.data.allUpgrades.NotUnityNull().Where(p => p.IsRevealed())
            .Where(p => !p.hideInDemo || !Managers.S.buildData.onlyUseDemoContent())
            .Distinct().ToList();
    }

    public List<Power> GetPossibleSkins()
    {
        return Managers.L.data.allSkins.NotUnityNull().Distinct().ToList();
    }

    public List<Power> GetPossibleWeaponUpgrades()
    {
        return Managers.L.data.allWeaponUpgrades.NotUnityNull()
            .Where(p => p.IsRevealed()).Distinct().ToList();
    }

    public Camera runemasterCamera;
    public Camera skinsCamera;
    public Camera weaponUpgradesCamera;

    [Button]
    public void UIOpenUpgrades()
    {
        OpenUpgrades();
    }

    [Button]
    public void UIOpenSkins()
    {
        OpenSkins();
    }

    [Button]
    public void UIOpenInrun()
    {
        OpenInrun();
    }

    [Button]
    public void UIClose()
    {
        merchant.Close();
    }

    public void OpenUpgrades()
    {
        // Sorting by currency then amount sets the order in which items reach the partition below.
        // Each list is then sorted again by its own key.
        var possibleItems = GetPossibleUpgrades().OrderBy(u => u.shopPrice.currency).ThenBy(u => u.shopPrice.amount).ToList();

        var locked = new List<Power>();
        var forSale = new List<Power>();
        var owned = new List<Power>();
         
        possibleItems.ForEach(p =>
        {
            // An item goes to exactly one list: not unlocked goes to locked, unlocked at level 0
            // goes to for sale, and any higher level goes to owned.
            if (!p.IsUnlocked())
            {
                locked.Add(p);
                return;
            }

            if (p.GetCurrentLevel() == 0)
            {
                forSale.Add(p);
                return;
            }

            owned.Add(p);
        });

        locked = locked.OrderBy(u => u.name).ToList();
        forSale = forSale.OrderBy(u => u.shopPrice.currency).ThenBy(u => u.shopPrice.amount).ToList();
        owned = owned.OrderBy(u => u.displayName).ToList();
    
        merchant.SetData(upgradeData, locked, forSale, owned);
        merchant.Open();

        merchant.OnBuy.AddListener(OnBuyUpgrade);
        merchant.OnClose.AddOneTimeListener(OnCloseUpgrades);

        Managers.CAM.TransitionToMerchant(runemasterCamera);
    }

    public void OnBuyUpgrade(UniversalMerchantItem _)
    {
        // The counter goes up before the selection check, so a purchase counts even when nothing
        // is selected.
        Managers.S.save.purchasedUpgrades++;

        if (Managers.INPUT?.selected?.GetComponentInParent<UniversalMerchantItem>() == null) { return; }

        // The selected power is captured before the categories are rebuilt, so focus can be
        // restored to it afterwards.
        var selected = Managers.INPUT.selected.GetComponentInParent<UniversalMerchantItem>().power;

        // Upgrades that became possible through the purchase but are not in any category yet are
        // added as locked items.
        GetPossibleUpgrades().Except(merchant.categories.SelectMany(category => category.items).Select(item => item.power)).ForEach(power =>
        {
            merchant.lockedCategory.CreateItem(power);
        });

        // The list is cloned because Move changes lockedCategory.items while it is being walked.
        // Locked items that are now unlocked move to for sale.
        merchant.lockedCategory.items.Clone().Where(item => item.power.IsUnlocked()).ForEach(item => item.Move(merchant.forSaleCategory));

        merchant.categories.ForEach(category => category.UpdateVisuals());

        // fix animations not playing properly from previous selection after an unlock
        DelayUtils.WaitForFrames(this, 2, () =>
        {
            merchant.items.LastOrDefault().gameObject.SetActive(false);
        });
        DelayUtils.WaitForFrames(this, 4, () =>
        {
            merchant.items.LastOrDefault().gameObject.SetActive(true);
        });
        DelayUtils.WaitForFrames(this, 6, () =>
        {
            merchant.uiPanel.UIUpdateGradient();
        });
        DelayUtils.WaitForFrames(this, 8, () =>
        {
            merchant.GetItem(selected)?.SelectActiveButton();
        });
    }

    public void OnCloseUpgrades()
    {
        merchant.OnBuy.RemoveListener(OnBuyUpgrade);
    }

    public void OpenSkins()
    {
        var possibleItems = GetPossibleSkins();

        var forSale = new List<Power>();
        // The default skin is always placed first in owned. Every skin not found in the save is
        // shown as locked, and nothing is offered for sale.
        var owned = possibleItems.Where(p => Managers.S.save.skinsFound.Contains(p.name))
            .Prepend(Managers.L.data.defaultSkin).ToList();
        var locked = possibleItems.Except(owned).ToList();

        merchant.SetData(skinData, locked, forSale, owned);
        merchant.Open();

        // This equips the card that matches the player's current skin so it shows as active when
        // the screen opens.
        merchant.ownedCategory.items.FirstOrDefault(i => i.power == Managers.HERO.player.currentSkin).Equip();

        Managers.CAM.TransitionToMerchant(skinsCamera);

        Managers.HERO.LookTowards(Managers.HERO.previousTile);
    }

    public void OpenInrun()
    {
        // The for-sale items are built in forSalePowers order. SetMerchantPrices depends on that
        // order to match price data by index.
        merchant.SetData(inrunData, null, forSalePowers.Select(d => d.power).ToList(), null);

        // The grid is padded to six items with locked placeholder cards. For example, four rolled
        // items get two placeholders.
        var missingForSaleItems = 6 - merchant.items.Count;
        if (missingForSaleItems > 0)
        {
            var prefabPower = Managers.L.data.lockedPrefab;
            for (int i = 0; i < missingForSaleItems; i++)
            {
                merchant.forSaleCategory.CreateItem(prefabPower, true);
            }
        }

        merchant.Open();

        // Entries bought earlier in this run are shown as owned again after a reopen or restart.
        forSalePowers
            .Where(pid => pid.owned)
            .Select(pid => merchant.forSaleCategory.items.FirstOrDefault(umi => umi.power == pid.power)).NotUnityNull()
            .ForEach(item => item.SetOwned());

        merchant.OnBuy.AddListener(OnBuyInrun);
        merchant.OnClose.AddOneTimeListener(OnCloseInrun);

        // Prices are applied two frames after opening rather than right away.
        DelayUtils.WaitForFrames(this, 2, SetMerchantPrices);
    }

    public void OnBuyInrun(UniversalMerchantItem item)
    {
        // All entries with the bought power are flagged, and the flag is saved at once so a
        // restart keeps the purchase.
        forSalePowers
            .Where(pid => pid.power == item.power)
            .ForEach(pid => pid.owned = true);

        SaveCachedItems();
        SetMerchantPrices();
    }

    public void OnCloseInrun()
    {
        merchant.OnBuy.RemoveListener(OnBuyInrun);
    }

    public void SetMerchantPrices()
    {
        // Item i is matched to forSalePowers[i]. Placeholder cards are skipped by their Locked
        // state, and they come after the real items.
        DelayUtils.For(this, merchant.items.Count, i =>
        {
            var dataItem = merchant.items[i];
            
            if (dataItem.state == UniversalMerchantItem.State.Locked)
            {
                return;
            }

            // Mangos keep their own quality and price offset. Other powers take the rolled values,
            // and their resulting price is written back to the power's shopPrice.
            if (dataItem.power != Managers.L.data.mangoPrefab)
            {
                dataItem.SetQuality(forSalePowers[i].quality);
                dataItem.price.percentDif = forSalePowers[i].priceRandom;
            }

            dataItem.price.roundDigit = -1;

            if (dataItem.power != Managers.L.data.mangoPrefab)
            {
                dataItem.power.shopPrice = dataItem.price;
            }

            dataItem.UpdateVisuals();
        });
    }

    [Button]
    public void OpenWeaponUpgrades()
    {
        var possibleItems = GetPossibleWeaponUpgrades().OrderBy(u => u.shopPrice.currency).ThenBy(u => u.shopPrice.amount).ToList();

        var locked = new List<Power>();
        var forSale = new List<Power>();
        var owned = new List<Power>();

        possibleItems.ForEach(p =>
        {
            if (!p.IsUnlocked())
            {
                locked.Add(p);
                return;
            }

            if (p.GetCurrentLevel() == 0)
            {
                forSale.Add(p);
                return;
            }

            owned.Add(p);
        });

        locked = locked.OrderBy(u => u.name).ToList();
        forSale = forSale.OrderBy(u => u.shopPrice.currency).ThenBy(u => u.shopPrice.amount).ToList();
        // Unlike the upgrades screen, owned weapon upgrades are sorted by name, not displayName.
        owned = owned.OrderBy(u => u.name).ToList();

        merchant.SetData(weaponData, locked, forSale, owned);
        merchant.Open();

        merchant.OnBuy.AddListener(OnBuyWeaponUpgrade);
        merchant.OnClose.AddOneTimeListener(OnCloseWeaponUpgrades);

        Managers.CAM.TransitionToMerchant(weaponUpgradesCamera);
    }

    public void OnBuyWeaponUpgrade(UniversalMerchantItem _)
    {
        // Same rebuild as OnBuyUpgrade, except no purchase counter is incremented.
        if (Managers.INPUT?.selected?.GetComponentInParent<UniversalMerchantItem>() == null) { return; }

        var selected = Managers.INPUT.selected.GetComponentInParent<UniversalMerchantItem>().power;

        GetPossibleWeaponUpgrades().Except(merchant.categories.SelectMany(category => category.items).Select(item => item.power)).ForEach(power =>
        {
            merchant.lockedCategory.CreateItem(power);
        });

        merchant.lockedCategory.items.Clone().Where(item => item.power.IsUnlocked()).ForEach(item => item.Move(merchant.forSaleCategory));

        merchant.categories.ForEach(category => category.UpdateVisuals());

        // fix animations not playing properly from previous selection after an unlock
        DelayUtils.WaitForFrames(this, 2, () =>
        {
            merchant.items.LastOrDefault().gameObject.SetActive(false);
        });
        DelayUtils.WaitForFrames(this, 4, () =>
        {
            merchant.items.LastOrDefault().gameObject.SetActive(true);
        });
        DelayUtils.WaitForFrames(this, 6, () =>
        {
            merchant.uiPanel.UIUpdateGradient();
        });
        DelayUtils.WaitForFrames(this, 8, () =>
        {
            merchant.GetItem(selected)?.SelectActiveButton();
        });
    }

    public void OnCloseWeaponUpgrades()
    {
        merchant.OnBuy.RemoveListener(OnBuyWeaponUpgrade);
    }
}
