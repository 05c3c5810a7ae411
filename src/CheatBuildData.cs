/*
 * Groups a build name with one weapon Power and a Power list.
 */
using DamageNumbersPro;
using System.Collections.Generic;
using UnityEngine;


public struct CheatBuildData
{
    public string buildName;
    public Power weapon;
    public List<Power> powers;
}
