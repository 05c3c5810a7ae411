using UnityEngine;

[System.Serializable]
public struct Price
{
    public int amount;
    public CurrencyType currency;
    /// <summary>
    /// Hidden from the Inspector but still serialized. With amount 100 and percentDif 10, the range
    /// spans 90 to 110 before rounding.
    /// </summary>
    [HideInInspector] public int percentDif; //The percentage that is subtracted/added to create the price range 
    [HideInInspector] public int roundDigit; //The closest digit it will round to
}
