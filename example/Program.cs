// Plays the host's part: the game starts, BepInEx adds the plug-in, frames run until the load has
// ended; then it prints the Secret faction and loads the two scenes the plug-in hooks.
using System;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using UnityEngine;
using UnityEngine.SceneManagement;

GameStartup.Run();
Chainloader.LoadPlugins(typeof(MonkeyKing.UManager).Assembly);
for (int i = 0; i < 500 && !Harmony.HasAnyPatches(MonkeyKing.UManager.modname); i++) Engine.RunFrame();

Console.WriteLine("Secret faction:");
foreach (UnitBlueprint unit in SLMALoader.SDic["factions"]["Secret"].Units)
    Console.WriteLine($"  {unit.name}: {unit.GetUnitCost(true)}");

var editor = SceneManager.LoadScene("UnitCreator_GamepadUI").GetRootGameObjects().Select(g => g.GetComponent<UnitEditorManager>()).First(m => m);
Console.WriteLine("Unit editor bases: " + string.Join(", ", editor.UnitBases.Select(b => b.BaseDisplayName)));

var core = SceneManager.LoadScene("05_AsiaTemple_VC").GetRootGameObjects().First(g => g.name == "Core");
Console.WriteLine($"Temple: root {core.name} at {core.transform.position} holds {core.transform.GetChild(0).name}");
