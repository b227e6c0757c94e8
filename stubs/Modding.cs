// A small working replacement of the modding libraries FhpSLib and SLMA, written from the
// plug-in's calls: the game's content tables, copy and reflection helpers, unit creation, bundle
// mods, the object pool and the loader's name tables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DM;
using FhpSLib;
using Landfall.TABS;
using UnityEngine;
using Object = UnityEngine.Object;

namespace FhpSLib
{
    /// <summary>The game's own content tables, read and written in place.</summary>
    public static class HelpLibrary
    {
        public static LandfallContentDatabase landfallContentDatabase => ContentDatabase.Instance().LandfallContentDatabase;

        public static Dictionary<DatabaseID, GameObject> m_weapons { get => Get<GameObject>("m_weapons"); set => Set("m_weapons", value); }
        public static Dictionary<DatabaseID, GameObject> m_projectiles { get => Get<GameObject>("m_projectiles"); set => Set("m_projectiles", value); }
        public static Dictionary<DatabaseID, GameObject> m_characterProps { get => Get<GameObject>("m_characterProps"); set => Set("m_characterProps", value); }
        public static Dictionary<DatabaseID, GameObject> m_combatMoves { get => Get<GameObject>("m_combatMoves"); set => Set("m_combatMoves", value); }
        public static Dictionary<DatabaseID, GameObject> m_unitBases { get => Get<GameObject>("m_unitBases"); set => Set("m_unitBases", value); }
        public static Dictionary<DatabaseID, UnitBlueprint> m_unitBlueprints { get => Get<UnitBlueprint>("m_unitBlueprints"); set => Set("m_unitBlueprints", value); }
        public static Dictionary<DatabaseID, Faction> m_factions { get => Get<Faction>("m_factions"); set => Set("m_factions", value); }

        private static FieldInfo Field(string name) => typeof(LandfallContentDatabase).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        private static Dictionary<DatabaseID, T> Get<T>(string name) => (Dictionary<DatabaseID, T>)Field(name).GetValue(landfallContentDatabase);
        private static void Set(string name, object value) => Field(name).SetValue(landfallContentDatabase, value);
    }

    public static class OtherLibrary
    {
        /// <summary>Calls a method by name, private ones included.</summary>
        public static object InvokeMethod(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);

        /// <summary>Adds a component of type T and copies the source's fields onto it.</summary>
        public static T AddCopiedComponent<T>(GameObject gameObject, T source) where T : Component =>
            gameObject.AddComponent<T>().DeepCopyOf(source);
    }

    public static class SLMATool
    {
        /// <summary>Copies the blueprint (or starts a new one), names it, gives it a new id and the
        /// icon, adds it to the faction and registers it.</summary>
        public static UnitBlueprint CreateUnit(string name, UnitBlueprint blueprint = null, Faction faction = null, Sprite icon = null)
        {
            UnitBlueprint unit = blueprint ? Object.Instantiate(blueprint) : ScriptableObject.CreateInstance<UnitBlueprint>();
            unit.name = name;
            unit.Entity.Name = name;
            unit.Entity.GUID = DatabaseID.NewID();
            unit.Entity.SpriteIcon = icon;
            if (faction) faction.Units = faction.Units.Append(unit).ToArray();
            HelpLibrary.m_unitBlueprints[unit.Entity.GUID] = unit;
            return unit;
        }
    }

    /// <summary>The hooks a mod registers for the game's spawn pipeline.</summary>
    public static class GOSLMA
    {
        public static List<Action<GameObject, Team, Unit, MeleeWeapon, RangeWeapon, LandfallContentDatabase>> EditWeapons = new List<Action<GameObject, Team, Unit, MeleeWeapon, RangeWeapon, LandfallContentDatabase>>();
        public static List<Action<GameObject, CharacterItem, PropItemData, Unit, int, LandfallContentDatabase>> EditClothes = new List<Action<GameObject, CharacterItem, PropItemData, Unit, int, LandfallContentDatabase>>();
        public static List<Action<GameObject, int, Unit, LandfallContentDatabase>> EditCombatMoves = new List<Action<GameObject, int, Unit, LandfallContentDatabase>>();
        public static List<Action<Unit, LandfallContentDatabase>> CodeAfterSpawn = new List<Action<Unit, LandfallContentDatabase>>();
        public static List<Action<GameObject, ProjectileHit, Unit, LandfallContentDatabase>> EditProjectiles = new List<Action<GameObject, ProjectileHit, Unit, LandfallContentDatabase>>();
    }
}

namespace FhpSLib.BundleModCore
{
    public class SLMABundleMod
    {
        public string Name;
        public string Version;
        private readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

        public static SLMABundleMod CreatSLMABundleMod(string name, string version) => new SLMABundleMod { Name = name, Version = version };
        public void AddAssetBundle(string name, AssetBundle bundle) => bundles[name] = bundle;
        public AssetBundle GetAssetBundle(string name) => bundles.TryGetValue(name, out var bundle) ? bundle : null;
    }
}

namespace SLMA
{
    public static class s
    {
        public static void SetField(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}

namespace SLMA.UPool
{
    public static class MyPool
    {
        private static readonly Dictionary<string, GameObject> pool = new Dictionary<string, GameObject>();

        /// <summary>Copies the object under the name, with the flags and parent; a template is kept
        /// out of the running scene. Its entity gets the id, and with registerMove it joins the
        /// combat-move table.</summary>
        public static GameObject AddObject(string name, GameObject original, bool template, HideFlags hideFlags, Transform parent, int id, bool registerMove)
        {
            GameObject copy = Object.Instantiate(original, parent);
            copy.name = name;
            copy.hideFlags = hideFlags;
            if (template) copy.MakeAsset();
            IDatabaseEntity entity = copy.GetComponentInChildren<IDatabaseEntity>();
            if (entity != null)
            {
                entity.Entity.GUID = new DatabaseID(id);
                entity.Entity.Name = name;
                if (registerMove) HelpLibrary.m_combatMoves[entity.Entity.GUID] = copy;
            }
            pool[name] = copy;
            return copy;
        }

        public static GameObject GetObject(string name) => pool.TryGetValue(name, out var found) ? found : null;
    }
}

/// <summary>The loader's tables of the game's content by name: "bases", "weapons", "moves",
/// "factions", "blueprints". Values are dynamic, as callers use them as several types.</summary>
public class SLMALoader
{
    private static SLMALoader instance;
    public static Dictionary<string, Dictionary<string, dynamic>> SDic = new Dictionary<string, Dictionary<string, dynamic>>();

    public static SLMALoader GetInstance()
    {
        if (instance != null) return instance;
        SDic["bases"] = ByName(HelpLibrary.m_unitBases.Values);
        SDic["weapons"] = ByName(HelpLibrary.m_weapons.Values);
        SDic["moves"] = ByName(HelpLibrary.m_combatMoves.Values);
        SDic["factions"] = ByName(HelpLibrary.m_factions.Values);
        SDic["blueprints"] = ByName(HelpLibrary.m_unitBlueprints.Values);
        return instance = new SLMALoader();
    }

    private static Dictionary<string, dynamic> ByName(IEnumerable<Object> objects)
    {
        var table = new Dictionary<string, dynamic>();
        foreach (var obj in objects) table[obj.name] = obj;
        return table;
    }
}

public static class ChineseLibrary
{
    /// <summary>Sets the colour of every material of the object's renderers.</summary>
    public static void 颜色设置(GameObject gameObject, Color color)
    {
        foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>())
            foreach (var material in renderer.materials) material.color = color;
    }
}
