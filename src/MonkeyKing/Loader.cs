/*
 * Plugin entry point that waits for the game's service locator and save-loader service, then sets
 * up the mod. After a short real-time pause it creates the shared loader and initializes UManager
 * with the content database. It then applies this assembly's Harmony patches, registers UManager's
 * edit hooks with the loader, and runs UManager.EditBlueprint on every loaded UnitBlueprint.
 */
using BepInEx;
using DM;
using FhpSLib;
using HarmonyLib;
using Landfall.TABS;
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
			// The coroutine is started by its name, so this string must match the method name
			// exactly.
			StartCoroutine("call");
		}

		private IEnumerator call()
		{
			yield return new WaitUntil(() => FindObjectOfType<ServiceLocator>() != null);
			yield return new WaitUntil(() => ServiceLocator.GetService<ISaveLoaderService>() != null);
			yield return new WaitForSecondsRealtime(0.3f);
			SLMALoader.GetInstance();
			LandfallContentDatabase database = ContentDatabase.Instance().LandfallContentDatabase;
			UManager.Init(database);
			// PatchAll applies every HarmonyPatch class in this assembly, which includes the
			// damage, projectile and melee prefixes.
			new Harmony(UManager.modname).PatchAll();
			GOSLMA.EditWeapons.Add(UManager.EditWeapons);
			GOSLMA.EditClothes.Add(UManager.EditClothes);
			GOSLMA.EditCombatMoves.Add(UManager.EditCombatMoves);
			GOSLMA.CodeAfterSpawn.Add(UManager.CodeAfterSpawn);
			GOSLMA.EditProjectiles.Add(UManager.EditProjectiles);
			foreach (UnitBlueprint unitBlueprint in Resources.FindObjectsOfTypeAll<UnitBlueprint>())
			{
				UManager.EditBlueprint(unitBlueprint, database);
			}
			Debug.Log("Loaded " + UManager.modname + " Successfully");
			Debug.Log(UManager.modname + "is made in SFT by NorriRo");
			Debug.Log(UManager.modder + "wished you a pleasant trip");
		}
	}
}
