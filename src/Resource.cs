/*
 * Four resource kinds; None is 0, so it is the default value.
 */
using UnityEngine;

public enum Resource
{
    None,
    Coins,
    Crystals,
    Souls
}
