/*
 * Three currency kinds, taking the default values 0, 1 and 2.
 */
using UnityEngine;

public enum CurrencyType
{
    Gold,
    Crystal,
    SoulOfChampion
}
