using BepInEx;
using DM;
using FhpSLib;
using HarmonyLib;
using Landfall.TABS;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MonkeyKing
{
	[BepInPlugin("monkeyking", "modder.cc.monkeyking", "1.0.0")]
	internal class Loader : BaseUnityPlugin
	{
		private void Awake()
		{
			base.StartCoroutine("call");
		}

		/// <summary>
		/// Waits until the game's service locator and save loader exist before touching the content
		/// database; the extra 0.3 s of real time lets them finish starting up.
		/// </summary>
		private IEnumerator call()
		{
			yield return new WaitUntil(() => FindObjectOfType<ServiceLocator>() != null);
			yield return new WaitUntil(() => ServiceLocator.GetService<ISaveLoaderService>() != null);
			yield return new WaitForSecondsRealtime(0.3f);
			SLMALoader.GetInstance();
			LandfallContentDatabase database = ContentDatabase.Instance().LandfallContentDatabase;
			UManager.Init(database);
			// Harmony patches are applied only after UManager.Init, since the prefixes read
			// UManager state such as the hit effect.
			new Harmony(UManager.modname).PatchAll();
			GOSLMA.EditWeapons.Add(new Action<GameObject, Team, Unit, MeleeWeapon, RangeWeapon, LandfallContentDatabase>(UManager.EditWeapons));
			GOSLMA.EditClothes.Add(new Action<GameObject, CharacterItem, PropItemData, Unit, int, LandfallContentDatabase>(UManager.EditClothes));
			GOSLMA.EditCombatMoves.Add(new Action<GameObject, int, Unit, LandfallContentDatabase>(UManager.EditCombatMoves));
			GOSLMA.CodeAfterSpawn.Add(new Action<Unit, LandfallContentDatabase>(UManager.CodeAfterSpawn));
			GOSLMA.EditProjectiles.Add(new Action<GameObject, ProjectileHit, Unit, LandfallContentDatabase>(UManager.EditProjectiles));
			// Edits every blueprint already loaded, including inactive assets that
			// FindObjectsOfTypeAll also returns.
			foreach (UnitBlueprint unitBlueprint in Resources.FindObjectsOfTypeAll<UnitBlueprint>())
			{
				UManager.EditBlueprint(unitBlueprint, database);
			}
			Debug.Log("Loaded " + UManager.modname + " Successfully");
			Debug.Log(UManager.modname + "is made in SFT by NorriRo");
			Debug.Log(UManager.modder + "wished you a pleasant trip");
			yield break;
		}
	}
}
