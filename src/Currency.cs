/*
 * Works out what a Price costs and moves that amount out of the matching currency balance.
 * GetAmount is the single cost used by CanAfford, Pay and DisplayString. Gold goes through the
 * smuggler discount, and the other currencies use the raw amount. Balances are read from the
 * current run for gold and from the save for the other two. Unknown currency types count as
 * holding 0, and paying them does nothing.
 */
using System;
using Renrovio.CoolUtils;
using TMPro;
using UnityEngine;

public static class Currency
{
    public static int GetAmount(this Price price)
    {
        return price.currency switch
        {
            CurrencyType.Gold => price.GetSmugglerPrice(),
            _ => price.amount
        };
    }
    public static int GetSmugglerPrice(this Price price)
    {
        // Applies the save's percent discount, then the price's own percent change, then rounding,
        // then the run's flat discount. AtLeast(0) stops a large flat discount from making a price
        // negative: with a rounded 3 and a flat discount of 5 the result is 0, not -2.
        var s = Managers.S.save.smugglerDiscountPercent;
        var extraS = Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.SmugglerDiscountFlat);
        return price.amount.AddPercent(-s).AddPercent(price.percentDif)
            .Round(price.roundDigit).Round()
            .Plus(-extraS).AtLeast(0);
    }
    public static int GetCurrencyAmount(this CurrencyType type)
    {
        return type switch
        {
            CurrencyType.Gold => Managers.S.currentRun.coins,
            CurrencyType.Crystal => Managers.S.save.moonShards,
            CurrencyType.SoulOfChampion => Managers.S.save.bossSouls,
            _ => 0
        };
    }
    public static bool CanAfford(this Price price) => price.currency.GetCurrencyAmount() >= price.GetAmount();
    public static void Pay(this Price price)
    {
        var toAdd = price.GetAmount();
        // Picks the adder for the price's currency, and it is called with the negated cost. A
        // currency type with no case here gets a no-op, so paying it changes nothing.
        Action<int> adding = price.currency switch
        {
            CurrencyType.Gold => i => Managers.L.AddCoins(i),
            CurrencyType.Crystal => Managers.L.AddMoonShards,
            CurrencyType.SoulOfChampion => Managers.L.AddBossSouls,
            _ => _ => { }
        };
        adding(-toAdd);
    }

    public static string DisplayString(this Price price) => $"{price.GetAmount()} {price.currency.Icon()}";

    public static string Icon(this CurrencyType type)
    {
        return type switch
        {
            CurrencyType.Gold => Utils.iconGold,
            CurrencyType.Crystal => Utils.iconMoonShard,
            CurrencyType.SoulOfChampion => Utils.iconBossSoul,
            _ => ""
        };
    }
}
