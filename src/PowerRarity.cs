/*
 * Per-rarity settings asset: the power type it covers, card and merchant frame visuals, shop
 * ordering, a selection weight defaulting to 1, and level-up prices.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Day of the Shell/Power/Power Rarity", order = ~99)]
public class PowerRarity : ScriptableObject
{
    public Power.Type type;
    public Material cardBackgroundMaterial;
    public Sprite inRunMerchantFrameBase;
    public Sprite inRunMerchantFrameHover;
    public Sprite inRunMerchantFrameActive;
    public int orderInShop;
    public int weight = 1;
    public List<int> levelUpPrices;
}
