/*
 * Calls Destroy on the icon holder's children, then sets the title to the rarity's name in lower
 * case.
 */
using Renrovio.CoolUtils;
using TMPro;
using UnityEngine;

public class CardCategory : MonoBehaviour
{
    public Transform cardIconHolder;
    public TMP_Text title;
    public CardIcon cardIconPrefab;
    
    public void DisplayPowers(PowerRarity rarity)
    {
        cardIconHolder.Children().Destroy();
        title.text = rarity.name.ToLower();
    }
}
