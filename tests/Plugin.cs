/*
 * Test helpers shared by the test classes. Load starts the game once and loads the plug-in
 * assembly. AssetMap exposes the asset loader's private map, SetState switches the game state, and
 * Unit and Child build minimal units in the scene. Test parallelization is off for the assembly,
 * so tests never touch this static state at the same time.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using DM;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.GameState;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the plug-in once as the game does, and builds units for the tests.</summary>
static class Plugin
{
    /// <summary>
    /// Set before startup runs, so a second call returns at once even if the first was still
    /// waiting on frames.
    /// </summary>
    static bool loaded;

    public static AssetBundle Bundle => MonkeyKing.UManager.mod.GetAssetBundle("Mod");

    public static void Load()
    {
        if (loaded) return;
        loaded = true;
        GameStartup.Run();
        Chainloader.LoadPlugins(typeof(MonkeyKing.UManager).Assembly);
        // Runs up to 500 frames until the plug-in's Harmony patches exist. Load still returns
        // after the cap, without failing, if they never appear.
        for (int i = 0; i < 500 && !Harmony.HasAnyPatches(MonkeyKing.UManager.modname); i++) Engine.RunFrame();
    }

    public static void SetState(GameState state) => ServiceLocator.GetService<GameStateManager>().GameState = state;

    public static Dictionary<DatabaseID, Object> AssetMap() => (Dictionary<DatabaseID, Object>)typeof(AssetLoader)
        .GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ContentDatabase.Instance().AssetLoader);

    /// <summary>A unit with its data, health handler, main rig and head, a second into its life.</summary>
    public static Unit Unit(Team team, Vector3 position, string armor = null)
    {
        var go = new GameObject("unit " + team);
        go.transform.position = position;
        var data = go.AddComponent<DataHandler>();
        // Health starts full at 1000.
        data.health = data.maxHealth = 1000f;
        // A lifetime of 1 makes the unit count as a second old.
        data.lifeTime = 1f;
        data.mainRig = Child(go, "rig").AddComponent<Rigidbody>();
        data.head = Child(go, "head").transform;
        var unit = go.AddComponent<Unit>();
        unit.Team = team;
        go.AddComponent<HealthHandler>();
        // Armor is copied from the pool as a child of the unit, so the pooled object itself is
        // left unchanged.
        if (armor != null) Object.Instantiate(SLMA.UPool.MyPool.GetObject(armor), go.transform);
        return unit;
    }

    public static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }
}
