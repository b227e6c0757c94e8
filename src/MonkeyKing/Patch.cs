/*
 * Harmony prefixes that make units carrying MonkeyArmor or MonkeyKingArmor resist hits, using each
 * component's armorhealth as a threshold. The damage prefix drops hits up to that value. For
 * MonkeyKingArmor it subtracts the value from larger hits and applies the rest itself. The
 * projectile prefix bounces projectiles off an armored unit when armorhealth reaches the
 * projectile's blockPoweredNeeded. The melee prefix stops an enemy weapon's swing when armorhealth
 * reaches that weapon's damage. WeaponTrail switches a weapon's two trails on and off with its
 * swing.
 */
using FhpSLib;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.GameState;
using Landfall.TABS.Workshop;
using MonkeyKing;
using System;
using UnityEngine;

[HarmonyPatch(typeof(HealthHandler), "TakeDamage")]
internal class TakeDamgePatch
{
    /// <summary>
    /// Returning false skips the original TakeDamage; returning true lets it run with the unchanged
    /// damage.
    /// </summary>
    [HarmonyPrefix]
    public static bool Prefix(HealthHandler __instance, Unit ___unit, float damage, GameStateManager ___m_gameStateManager, bool ___isInvulnerable, DataHandler ___data, Action ___takeDamageAction, Unit damager, bool ___isRestrictedInGameMode, SettingsInstance ___m_bugUnitsDying)
    {
		// MonkeyArmor only blocks: with armorhealth 50 a hit of 40 is dropped, but a hit of 60
		// reaches the original method at the full 60 unless MonkeyKingArmor is also present.
		if (___unit.gameObject.GetComponentInChildren<MonkeyArmor>())
		{
			if (damage <= ___unit.gameObject.GetComponentInChildren<MonkeyArmor>().armorhealth)
			{
				return false;
            }
		}
		if (___unit.gameObject.GetComponentInChildren<MonkeyKingArmor>())
		{
			if (damage <= ___unit.gameObject.GetComponentInChildren<MonkeyKingArmor>().armorhealth)
			{
                return false;
			}
			if (damage > ___unit.gameObject.GetComponentInChildren<MonkeyKingArmor>().armorhealth)
			{
				// MonkeyKingArmor works as a flat reduction on larger hits: with armorhealth 50, a
				// hit of 80 is applied as 30.
				damage = damage - ___unit.gameObject.GetComponentInChildren<MonkeyKingArmor>().armorhealth;
				if (damage < 0)
				{
					damage = 0;
                }
				Mathf.Clamp(damage, 0f, float.MaxValue);
                if (___m_gameStateManager == null)
				{
					___m_gameStateManager = ServiceLocator.GetService<GameStateManager>();
				}
				// From here, the hit is discarded outside BattleState, while invulnerable, during
				// immunity, in the unit's first 0.3 seconds, or when WasDamaged(null, null) is
				// true.
				if (___m_gameStateManager != null && ___m_gameStateManager.GameState != GameState.BattleState)
				{
					return false;
				}

				if (___isInvulnerable)
				{
					return false;
				}

				if (___data.immunityForSeconds > 0f)
				{
					if (damage > 0f)
					{
						return false;
					}
				}
				if (___data.lifeTime < 0.3f)
				{
					return false;
				}
				if (___unit.WasDamaged(null, null))
				{
					return false;
				}
				// The order is the damage callback, then recording the hit on the unit, then
				// crediting the damager, and only then changing health.
				if (___takeDamageAction != null)
				{
					___takeDamageAction();
				}
				___unit.WasDamaged(damage);
				if (damager)
				{
					damager.DealDamage(damage);
				}
				bool loseHealth = true;
				// With the DLC flag set and the setting at 1, health drops only when the unit is
				// restricted in the game mode.
				if (Bugs._DLC_ACTIVATED && ___m_bugUnitsDying.currentValue == 1)
				{
					loseHealth = ___isRestrictedInGameMode;
				}
				if (loseHealth)
				{
					___data.health -= damage;
					// The clamp only caps health at maxHealth, so health can go below zero and
					// reach the death check below.
					___data.health = Mathf.Clamp(___data.health, float.NegativeInfinity, ___data.maxHealth);
				}
				if (___data.health <= 0f)
				{
					__instance.Die(damager);
					return false;
				}
				// Damage feedback is called by name through the reflection helper, and only for
				// hits that did not kill the unit.
				OtherLibrary.InvokeMethod(__instance, "DamageFeedback", damage);
				return false;
			}
        }
		// Units with neither armor component fall through to the game's own damage handling.
		return true;
	}
}

public class MonkeyArmor : MonoBehaviour
{
	public float armorhealth;
}


[HarmonyPatch(typeof(ProjectileHit), "Hit")]
internal class ProjectilePatch
{
    [HarmonyPrefix]
    public static bool Prefix(ProjectileHit __instance, RaycastHit sentHit, float multiplier, ref MoveTransform ___move, ref RaycastTrail ___trail, ref TeamHolder ___teamHolder)
    {
        // The hit object's Unit is found through its parents, and either armor component on that
        // unit is enough if its armorhealth is at least blockPoweredNeeded.
        if (sentHit.transform.gameObject.GetComponentInParent<Unit>() && (sentHit.transform.gameObject.GetComponentInParent<Unit>().GetComponentInChildren<MonkeyArmor>()
            && sentHit.transform.gameObject.GetComponentInParent<Unit>().GetComponentInChildren<MonkeyArmor>().armorhealth >= __instance.blockPoweredNeeded
			|| sentHit.transform.gameObject.GetComponentInParent<Unit>().GetComponentInChildren<MonkeyKingArmor>()
			&& sentHit.transform.gameObject.GetComponentInParent<Unit>().GetComponentInChildren<MonkeyKingArmor>().armorhealth >= __instance.blockPoweredNeeded))
        {
            if (___move)
            {
                // The velocity is mirrored about the surface normal and cut to 20–40% of its
                // speed, so the projectile bounces off weakly.
                ___move.velocity = Vector3.Reflect(___move.velocity, sentHit.normal) * UnityEngine.Random.Range(0.2f, 0.4f);
            }
            if (___trail)
            {
                ___trail.ignoredFrames = 3;
            }
            UnityEngine.Object.Instantiate(UManager.hiteffect, sentHit.point, Quaternion.identity).GetComponentInChildren<ParticleSystem>().Play();
            // Skipping the original Hit means the deflected projectile does not deal its hit to
            // the unit.
            return false;
        }
        return true;
    }
}

[HarmonyPatch(typeof(CollisionWeapon), "OnCollisionEnter")]
internal class WeaponPatch
{
    [HarmonyPrefix]
    public static bool Prefix(CollisionWeapon __instance, Collision collision, ref MeleeWeapon ___meleeWeapon, ref Rigidbody ___rig, ref DataHandler ___connectedData)
    {
        if (collision.gameObject.GetComponentInParent<Unit>())
        {
			// Here the armor is compared with the weapon's damage value, not with a block-power
			// field.
			if (collision.gameObject.GetComponentInParent<Unit>().GetComponentInChildren<MonkeyArmor>() && collision.gameObject.GetComponentInParent<Unit>().GetComponentInChildren<MonkeyArmor>().armorhealth >= __instance.damage
				|| collision.gameObject.GetComponentInParent<Unit>().GetComponentInChildren<MonkeyKingArmor>() && collision.gameObject.GetComponentInParent<Unit>().GetComponentInChildren<MonkeyKingArmor>().armorhealth >= __instance.damage)
			{
				// Only enemy weapons are stopped; a teammate striking an armored unit is not
				// affected.
				if (__instance.GetComponentInParent<Unit>().Team != collision.gameObject.GetComponentInParent<Unit>().Team)
				{
					___meleeWeapon.StopSwing();
					UnityEngine.Object.Instantiate(UManager.hiteffect, collision.contacts[0].point, Quaternion.identity).GetComponentInChildren<ParticleSystem>().Play();
				}
			}
		}

        // This always returns true, so the original collision handling still runs, even after the
        // swing has been stopped.
        return true;
    }
}

namespace MonkeyKing
{
	/// <summary>
	/// Switches the first two TrailRenderers under this object on and off to match the child
	/// MeleeWeapon's isSwinging flag. It needs at least two TrailRenderers, and it only writes to
	/// them when the first trail's state differs from the swing state.
	/// </summary>
	public class WeaponTrail : MonoBehaviour
    {
		public void Update()
        {
			if (!GetComponentInChildren<MeleeWeapon>().isSwinging)
			{
				if (GetComponentInChildren<TrailRenderer>().emitting)
				{
					GetComponentInChildren<TrailRenderer>().emitting = false;
					GetComponentsInChildren<TrailRenderer>()[1].emitting = false;
				}
				return;
			}
			else
			{
				if (!GetComponentInChildren<TrailRenderer>().emitting)
				{
					GetComponentInChildren<TrailRenderer>().emitting = true;
					GetComponentsInChildren<TrailRenderer>()[1].emitting = true;
				}
				return;
			}
		}
    }
}
