/*
 * Base for components that apply a power's effect, with helpers that turn configured variables
 * into numbers or strings. Subclasses implement CanActivate, Activate and Upgrade, and every
 * helper here reads the power field. Variable and VariableType let data pick a fixed value, the
 * power's own x, y or damage types, or quantities read from the current run at the moment GetValue
 * is called.
 */
using System;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class PowerEffect : MonoBehaviour {
    [HideInInspector]
    public Power power;
    
    public int requiredWeaponLevel;
    
    /// <summary>
    /// True when no level is required, the power is not a weapon, or the saved level for its weapon
    /// type meets the requirement. A weapon type with no saved entry fails, and required 2 with
    /// saved level 1 returns false.
    /// </summary>
    public bool UnlockedWeaponLevelRequirement() {
        return requiredWeaponLevel <= 0 || power.type != Power.Type.Weapon ||
               (Managers.S.save.weaponLevel.TryGetValue(power.weaponType, out var level) && level >= requiredWeaponLevel);
    }
    
    public abstract bool CanActivate();
    public abstract void Activate();
    public abstract void Upgrade();

    [Serializable]
    public class Variable {
        public int value;
        /// <summary>
        /// Multiplier for the run-state types MONEY, CONSECUTIVE_ATTACKS, MISSING_HEALTH and
        /// TOTAL_DAMAGED_ENEMIES; the other types ignore it.
        /// </summary>
        [FormerlySerializedAs("howMuchFor100gold")] public float dynamicFactor;
        public Type type;
        

        public enum Type {
            X,
            Y,
            CONSTANT,
            MONEY,
            CONSECUTIVE_ATTACKS,
            MISSING_HEALTH,
            TOTAL_DAMAGED_ENEMIES,
            X_MINUS_3,
        }
        public float GetValue(Power power) {
            var v = 0f;
            switch (type) {
                case Type.X:
                    v = power.x;
                    break;
                case Type.X_MINUS_3:
                    v = power.x - 3f;
                    break;
                case Type.Y:
                    v = power.y;
                    break;
                case Type.CONSTANT:
                    v = value;
                    break;
                case Type.MONEY:
                    // Counts whole hundreds of coins: with 250 coins and a factor of 2, RoundDown
                    // gives 2 and the value is 4.
                    v = dynamicFactor * (Managers.S.currentRun.coins / 100f).RoundDown();
                    break;
                case Type.CONSECUTIVE_ATTACKS:
                    // The first attack of a streak adds nothing: a count of 3 with a factor of 5
                    // gives 10.
                    v = dynamicFactor * (Managers.HERO.player.currentConsecutiveAttackCount - 1);
                    break;
                case Type.MISSING_HEALTH:
                    v = dynamicFactor * (Managers.HERO.GetMaxHealth() - Managers.HERO.GetCurrentHealth());
                    break;
                case Type.TOTAL_DAMAGED_ENEMIES:
                    v = dynamicFactor * (Managers.U.CountDamagedEnemies());
                    break;
                    
                default:
                    // Any type without a case throws instead of yielding zero.
                    throw new ArgumentOutOfRangeException();
            }
            
            return v;
        }
    }
    
    [Serializable]
    public class VariableType {
        
        public string value;
        public Type type;
        public enum Type
        {
            TYPE1, // DamageType
            TYPE2,
            TYPE3,
            CONSTANT,
        }
        public string GetValue(Power power) {
            string res;
            switch (type) {
                case Type.CONSTANT:
                    res = value;
                    break;
                case Type.TYPE1:
                    res = power.damageType;
                    break;
                
                case Type.TYPE2:
                    res = power.damageType2;
                    break;
                // TYPE3 has no case of its own and lands here with any other unmatched value.
                default:
                    res = "";
                    break;
            }
            
            return res;
        }
    }
}
