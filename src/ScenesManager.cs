/*
 * Reacts to scene loads for as long as the component lives, since it subscribes in the constructor
 * and unsubscribes in OnDestroy. When the gamepad unit creator opens, each base in UManager.bases
 * is added to the editor's list of unit bases. When the temple map opens, an "Unlock" prefab from
 * the mod's "Mod" asset bundle is placed under a new "Core" object at the origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FhpSLib;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using Landfall.TABS.Workshop;
using UnityEngine;
using UnityEngine.SceneManagement;
using MonkeyKing;

public class ScenesManager : MonoBehaviour
{
    /// <summary>
    /// Subscribes in the constructor, so each instance adds its own handler; OnDestroy removes it.
    /// </summary>
    public ScenesManager()
    {
        SceneManager.sceneLoaded += this.SceneLoaded;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= this.SceneLoaded;
    }

    public void SceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        if (scene.name == "UnitCreator_GamepadUI")
        {
            // If no root object carries a UnitEditorManager, Find returns null and the
            // GetComponent call after it throws.
            UnitEditorManager component = scene.GetRootGameObjects().ToList().Find((GameObject x) => x.GetComponent<UnitEditorManager>()).GetComponent<UnitEditorManager>();
            List<UnitEditorManager.UnitBaseWrapper> list = component.UnitBases.ToList();
            foreach (Unit unit in UManager.bases)
            {
                // Each base gets a new blueprint cloned from the loader's "CustomWobbler"
                // blueprint, whose UnitBase is then set to that base's GameObject.
                UnitBlueprint unitBlueprint = SLMATool.CreateUnit("MoreContent Custom:" + unit.Entity.Name, (UnitBlueprint)SLMALoader.SDic["blueprints"]["CustomWobbler"], null, null);
                unitBlueprint.UnitBase = unit.gameObject;
                list.Add(new UnitEditorManager.UnitBaseWrapper
                {
                    BaseDisplayName = unit.Entity.Name,
                    BaseIcon = unit.Entity.SpriteIcon,
                    UnitBaseBlueprint = unitBlueprint,
                    UnitBaseRestriction = CharacterItem.UnitBaseRestrictions.None
                });
            }
            // The list is a copy, so the editor only sees the added bases once the whole array is
            // assigned back, with them after the existing bases.
            component.UnitBases = list.ToArray();
        }
		if (scene.name == "05_AsiaTemple_VC")
		{
            GameObject core = new GameObject();
            core.name = "Core";
            core.transform.position = Vector3.zero;
            // The prefab is loaded from the bundle again on every load of this scene, and each
            // load adds its own Core object.
            UnityEngine.Object.Instantiate(UManager.mod.GetAssetBundle("Mod").LoadAsset<GameObject>("Unlock"), core.transform);
        }
    }
}
