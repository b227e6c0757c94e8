/*
 * Holds the armorhealth threshold that the damage, projectile and melee patches compare against.
 */
using UnityEngine;

public class MonkeyKingArmor : MonoBehaviour
{
    public float armorhealth;
}
