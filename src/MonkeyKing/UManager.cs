/*
 * Loads the mod's embedded asset bundle into the game's content tables and builds a custom unit
 * and its clone from it. Init reads the "monkeyking" resource and stores the bundle on the shared
 * mod field under the key "Mod". It then registers each weapon, projectile, prop, ability and unit
 * base by GUID, both in HelpLibrary's tables and in the AssetLoader's private
 * m_nonStreamableAssets dictionary, merges sound banks and voice bundles, and creates pooled
 * moves. Init ends by calling Init2, which reads the bundle back through mod and looks up those
 * pooled moves by name. The other static helpers handle recolouring, sprite loading, component
 * removal, event conditions and generic bundle registration.
 */
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using DM;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using SLMA.UPool;
using BepInEx;
using FhpSLib;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using Object = System.Object;
using Debug = UnityEngine.Debug;
using UnityEngine.Events;
using SLMA;
using Landfall.TABS.Workshop;
using HarmonyLib;
using FhpSLib.BundleModCore;
using MonkeyKing;

namespace MonkeyKing
{
    public static class UManager
    {
            public static string modname = "MonkeyKing";
            public static string modder = "SampleModder";
            private static string com = null;
            /// <summary>
            /// Assigned in Init and read throughout Init2, so Init2 cannot run before Init has set
            /// it.
            /// </summary>
            public static SLMABundleMod mod;

            /// <summary>
            /// Init adds the Unit component of each unit base it registers; nothing in this class
            /// removes entries.
            /// </summary>
            public static List<Unit> bases = new List<Unit>();
            /// <summary>
            /// Loaded by name in Init; LoadAsset yields null if the bundle has no GameObject with
            /// that name, so this can stay null.
            /// </summary>
            public static GameObject hiteffect;


            /// <summary>
            /// This method and the four like it below have empty bodies, so calling them changes
            /// nothing.
            /// </summary>
            public static void EditBlueprint(UnitBlueprint unit, LandfallContentDatabase db) // Edit Blueprint
            {
            }
            public static void EditClothes(GameObject cloth, CharacterItem item, PropItemData data, Unit unit,
                int index, LandfallContentDatabase db) // Edit Clothes
            {
            }
            public static void EditProjectiles(GameObject proj, ProjectileHit projhit, Unit unit,
                LandfallContentDatabase db) // Edit Projectiles!
            {
            }
            public static void EditCombatMoves(GameObject move, int index, Unit unit, LandfallContentDatabase db) // Edit Combat Moves
            {
            }
            public static void CodeAfterSpawn(Unit unit, LandfallContentDatabase db)
            {
            }
            public static void Init(LandfallContentDatabase db) // Init Gameobjects that shouldn't be spawned as children!
            {
                // The name must match an embedded resource of this assembly; otherwise
                // GetManifestResourceStream returns null and the bundle cannot be loaded from it.
                using (Stream ModStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("monkeyking"))
                {
                    AssetBundle bundle = AssetBundle.LoadFromStream(ModStream);
                    // The bundle is stored under the key "Mod", and Init2 fetches it with that
                    // exact key for every asset it reads.
                    UManager.mod = SLMABundleMod.CreatSLMABundleMod("MonkeyKing","1.0");
                    UManager.mod.AddAssetBundle("Mod", bundle);
                    UManager.hiteffect = bundle.LoadAsset<GameObject>("弹反特效");
                // Each if below is checked on its own, so a prefab carrying several entity
                // components enters every matching table. The guards test the root's component,
                // while the Add calls use GetComponentInChildren, which checks the root first, so
                // both see the same GUID.
                foreach (var moditem in bundle.LoadAllAssets<GameObject>())
                {
                        Debug.Log(moditem.name);
                        // A weapon whose GUID HelpLibrary already holds skips the whole block, so
                        // neither table is touched for it.
                        if (moditem.GetComponent<WeaponItem>() &&
                         !HelpLibrary.m_weapons.ContainsKey(moditem.GetComponent<WeaponItem>().Entity.GUID))
                    {
                        // Only this one weapon prefab gets the trail and scale components, and
                        // they are added before the prefab is entered in the tables.
                        if (moditem.name == "齐天大圣金箍棒")
                        {
                            moditem.AddComponent<WeaponTrail>();
                            moditem.AddComponent<WeaponScaleChange>();
                        }

                        // The table is read, extended and assigned back; the same read-add-assign
                        // pattern repeats for every entity type below.
                        Dictionary<DatabaseID, GameObject> weapons = HelpLibrary.m_weapons;
                        weapons.Add(moditem.GetComponentInChildren<WeaponItem>().Entity.GUID, moditem.gameObject);
                        HelpLibrary.m_weapons = weapons;

                        // GetValue returns the loader's own dictionary object, so the Add below
                        // changes it directly and SetValue writes the same reference back.
                        Dictionary<DatabaseID, UnityEngine.Object> assetlist =
                            (Dictionary<DatabaseID, UnityEngine.Object>) typeof(AssetLoader)
                                .GetField("m_nonStreamableAssets",
                                    BindingFlags.NonPublic | BindingFlags.Instance)
                                .GetValue(ContentDatabase.Instance().AssetLoader);
                        assetlist.Add(moditem.GetComponentInChildren<WeaponItem>().Entity.GUID,
                            moditem.gameObject);
                        typeof(AssetLoader)
                            .GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance)
                            .SetValue(ContentDatabase.Instance().AssetLoader,
                                assetlist); //Sets a private field m_nonStreamableAssets. Assets that needs to be set when spawn!
                    }
                        if (moditem.GetComponent<ProjectileEntity>() &&
                            !HelpLibrary.m_projectiles.ContainsKey(moditem.GetComponent<ProjectileEntity>().Entity.GUID))
                        {
                            Dictionary<DatabaseID, GameObject> projs = HelpLibrary.m_projectiles;
                            projs.Add(moditem.GetComponentInChildren<ProjectileEntity>().Entity.GUID, moditem.gameObject);
                            HelpLibrary.m_projectiles = projs;

                            Dictionary<DatabaseID, UnityEngine.Object> assetlist =
                                (Dictionary<DatabaseID, UnityEngine.Object>) typeof(AssetLoader)
                                    .GetField("m_nonStreamableAssets",
                                        BindingFlags.NonPublic | BindingFlags.Instance)
                                    .GetValue(ContentDatabase.Instance().AssetLoader);
                            assetlist.Add(moditem.GetComponentInChildren<ProjectileEntity>().Entity.GUID,
                                moditem.gameObject);
                            typeof(AssetLoader)
                                .GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance)
                                .SetValue(ContentDatabase.Instance().AssetLoader,
                                    assetlist); //Sets a private field m_nonStreamableAssets. Assets that needs to be set when spawn!
                        }

                        if (moditem.GetComponent<PropItem>() &&
                         !HelpLibrary.m_characterProps.ContainsKey(moditem.GetComponent<PropItem>().Entity.GUID))
                    {
                        Dictionary<DatabaseID, GameObject> props = HelpLibrary.m_characterProps;
                        props.Add(moditem.GetComponentInChildren<PropItem>().Entity.GUID, moditem.gameObject);
                        HelpLibrary.m_characterProps = props;

                        Dictionary<DatabaseID, UnityEngine.Object> assetlist =
                            (Dictionary<DatabaseID, UnityEngine.Object>) typeof(AssetLoader)
                                .GetField("m_nonStreamableAssets",
                                    BindingFlags.NonPublic | BindingFlags.Instance)
                                .GetValue(ContentDatabase.Instance().AssetLoader);
                        assetlist.Add(moditem.GetComponentInChildren<PropItem>().Entity.GUID,
                            moditem.gameObject);
                        typeof(AssetLoader)
                            .GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance)
                            .SetValue(ContentDatabase.Instance().AssetLoader,
                                assetlist); //Sets a private field m_nonStreamableAssets. Assets that needs to be set when spawn!
                    }

                    if (moditem.GetComponent<SpecialAbility>() &&
                        !HelpLibrary.m_combatMoves.ContainsKey(moditem.GetComponent<SpecialAbility>().Entity.GUID))
                    {
                        Dictionary<DatabaseID, GameObject> moves = HelpLibrary.m_combatMoves;
                        moves.Add(moditem.GetComponentInChildren<SpecialAbility>().Entity.GUID, moditem.gameObject);
                        HelpLibrary.m_combatMoves = moves;

                        Dictionary<DatabaseID, UnityEngine.Object> assetlist =
                            (Dictionary<DatabaseID, UnityEngine.Object>) typeof(AssetLoader)
                                .GetField("m_nonStreamableAssets",
                                    BindingFlags.NonPublic | BindingFlags.Instance)
                                .GetValue(ContentDatabase.Instance().AssetLoader);
                        assetlist.Add(moditem.GetComponentInChildren<SpecialAbility>().Entity.GUID,
                            moditem.gameObject);
                        typeof(AssetLoader)
                            .GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance)
                            .SetValue(ContentDatabase.Instance().AssetLoader,
                                assetlist); //Sets a private field m_nonStreamableAssets. Assets that needs to be set when spawn!
                            // Only the ability with this name gets the extra component, and only
                            // on the pass that registers it; its projectile is the bundle asset
                            // loaded by the name given here.
                            if (moditem.name == "火眼金睛发射")
                            {
                                moditem.AddComponent<火眼金睛>().projectile = bundle.LoadAsset<GameObject>("火眼金睛");
                                // Color does not clamp its components, so the values 2, 2, 0 are
                                // kept as given.
                                moditem.GetComponent<火眼金睛>().targetColor = new Color(2,2,0);
                            }

                    }


                    if (moditem.GetComponent<Unit>() &&
                         !HelpLibrary.m_unitBases.ContainsKey(moditem.GetComponent<Unit>().Entity.GUID))
                    {
                        // A TeamColor with no redMaterial takes its settings from the Humanoid
                        // base's first TeamColor. Its own materialID is saved first and restored
                        // afterwards, so the copy cannot change it; for example, a TeamColor with
                        // materialID 2 still has 2 afterwards. TeamColors that already have a
                        // redMaterial are left as they are.
                        if(moditem.GetComponentInChildren<TeamColor>())
                        foreach (var team in moditem.GetComponentsInChildren<TeamColor>())
                        {
                                if (team.redMaterial == null)
                                {
                                    int tempid = team.materialID;
                                    team.DeepCopyOf(SLMALoader.SDic["bases"]["Humanoid"].GetComponentInChildren<TeamColor>());
                                        team.materialID = tempid;
                                }
                        }
                            // Only the first EyeSpawner found receives the Humanoid base's
                            // eyeObject; any further EyeSpawners keep their own.
                            if (moditem.GetComponentInChildren<EyeSpawner>())
                            moditem.GetComponentInChildren<EyeSpawner>().eyeObject =
                                SLMALoader.SDic["bases"]["Humanoid"].GetComponentInChildren<EyeSpawner>().eyeObject;
                        // The local named bases hides the static field, so the field has to be
                        // reached through UManager.bases.
                        Dictionary<DatabaseID, GameObject> bases = HelpLibrary.m_unitBases;
                        UManager.bases.Add(moditem.GetComponentInChildren<Unit>());
                        bases.Add(moditem.GetComponentInChildren<Unit>().Entity.GUID, moditem.gameObject);
                        HelpLibrary.m_unitBases = bases;

                        Dictionary<DatabaseID, UnityEngine.Object> assetlist =
                            (Dictionary<DatabaseID, UnityEngine.Object>) typeof(AssetLoader)
                                .GetField("m_nonStreamableAssets",
                                    BindingFlags.NonPublic | BindingFlags.Instance)
                                .GetValue(ContentDatabase.Instance().AssetLoader);
                        assetlist.Add(moditem.GetComponentInChildren<Unit>().Entity.GUID,
                            moditem.gameObject);
                        typeof(AssetLoader)
                            .GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance)
                            .SetValue(ContentDatabase.Instance().AssetLoader,
                                assetlist); //Sets a private field m_nonStreamableAssets. Assets that needs to be set when spawn!
                    } //Loads moditem!


                    if (moditem.GetComponent<SpecialAbility>() &&
                        !HelpLibrary.m_combatMoves.ContainsKey(moditem.GetComponent<SpecialAbility>().Entity.GUID))
                    {
                        Dictionary<DatabaseID, GameObject> moves = HelpLibrary.m_combatMoves;
                        moves.Add(moditem.GetComponentInChildren<SpecialAbility>().Entity.GUID, moditem.gameObject);
                        HelpLibrary.m_combatMoves = moves;

                        Dictionary<DatabaseID, UnityEngine.Object> assetlist =
                            (Dictionary<DatabaseID, UnityEngine.Object>) typeof(AssetLoader)
                                .GetField("m_nonStreamableAssets",
                                    BindingFlags.NonPublic | BindingFlags.Instance)
                                .GetValue(ContentDatabase.Instance().AssetLoader);
                        assetlist.Add(moditem.GetComponentInChildren<SpecialAbility>().Entity.GUID,
                            moditem.gameObject);
                        typeof(AssetLoader)
                            .GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance)
                            .SetValue(ContentDatabase.Instance().AssetLoader,
                                assetlist); //Sets a private field m_nonStreamableAssets. Assets that needs to be set when spawn!
                    }
                }
                    // SoundBank.Categories is an array, so it is copied into a list, extended and
                    // assigned back. A bank with 10 categories plus a bundle bank with 3 ends up
                    // with 13, the bundle's last.
                    foreach (var bundleobj in bundle.LoadAllAssets<SoundBank>())
                    {
                        SoundBank sb = ServiceLocator.GetService<SoundPlayer>().soundBank;
                        List<SoundBankCategory> sblist = sb.Categories.ToList();
                        foreach (var item in bundleobj.Categories)
                        {
                            sblist.Add(item);
                        }
                        sb.Categories = sblist.ToArray();
                    }
                    // Unlike the per-item reads in the loop above, both private dictionaries here
                    // are fetched once before the voice loop and written back after it.
                    Dictionary<DatabaseID, UnityEngine.Object> nonStreamableAssets =
(Dictionary<DatabaseID, UnityEngine.Object>)typeof(AssetLoader)
        .GetField("m_nonStreamableAssets",
            BindingFlags.NonPublic | BindingFlags.Instance)
        .GetValue(ContentDatabase.Instance().AssetLoader);
                    Dictionary<DatabaseID, VoiceBundle> voiceBundles = (Dictionary<DatabaseID, VoiceBundle>)typeof(LandfallContentDatabase)
                            .GetField("m_voiceBundles", BindingFlags.NonPublic | BindingFlags.Instance)
                            .GetValue(FhpSLib.HelpLibrary.landfallContentDatabase);
                    foreach (var voiceBundle in bundle.LoadAllAssets<VoiceBundle>())
                    {
                        // A voice bundle whose GUID m_voiceBundles already holds is not added to
                        // that table again.
                        if(!voiceBundles.ContainsKey(voiceBundle.Entity.GUID))
                        voiceBundles.Add(voiceBundle.Entity.GUID, voiceBundle);

                        nonStreamableAssets.Add(voiceBundle.Entity.GUID, voiceBundle);
                    }
                    typeof(LandfallContentDatabase)
                        .GetField("m_voiceBundles", BindingFlags.NonPublic | BindingFlags.Instance)
                        .SetValue(FhpSLib.HelpLibrary.landfallContentDatabase,
                            voiceBundles);
                        typeof(AssetLoader)
                            .GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance)
                            .SetValue(ContentDatabase.Instance().AssetLoader,
                                nonStreamableAssets);
                    // Called only after every table above has been filled.
                    ServiceLocator.GetService<CustomContentLoaderModIO>().QuickRefresh();
                    // Creates a GameObject named "MapsCore" carrying ScenesManager; the DontSave
                    // flag keeps it out of saved scenes.
                    GameObject scenesManger = new GameObject();
                    scenesManger.name = "MapsCore";
                    scenesManger.hideFlags = HideFlags.DontSave;
                    scenesManger.AddComponent<ScenesManager>();
                    // A single template, a copy of Halfling_Jump with its dodge components and
                    // event listeners stripped, is the source for both armour moves below. Each
                    // pooled copy gets its own fixed id.
                    GameObject armorMove = CreateNewMove("PerMove");
                    GameObject parryArmor = MyPool.AddObject("弹反护甲", armorMove, true, HideFlags.DontSave, null, 20046816, true);
                    // All three moves made here get the same Unlock tag, and its value matches the
                    // unit name passed to CreateUnit in Init2.
                    parryArmor.GetComponentInChildren<SpecialAbility>().tags = new List<CharacterItem.Tag>()
                    {
                        new CharacterItem.Tag()
                        {
                            tagType = CharacterItem.TagType.Unlock, value = "齐天大圣"
                        }
                    };
                    // The two armours differ in component type and armorhealth: 50 here and 100 on
                    // the other.
                    parryArmor.AddComponent<MonkeyArmor>().armorhealth = 50;
                    GameObject kingArmor = MyPool.AddObject("猴王护甲",armorMove,true,HideFlags.DontSave, null, 20046819, true);
                    kingArmor.GetComponentInChildren<SpecialAbility>().tags = new List<CharacterItem.Tag>() { 
                        new CharacterItem.Tag()
                        {
                            tagType = CharacterItem.TagType.Unlock, value = "齐天大圣"
                        } 
                    };
                    kingArmor.AddComponent<MonkeyKingArmor>().armorhealth = 100;
                    // This move is built from the Hover move rather than the template. Its Wings
                    // keep a flightForce of only 0.0001.
                    GameObject steadyMove = MyPool.AddObject("不易摔倒",SLMALoader.SDic["moves"]["Hover"], true,
                        HideFlags.DontSave, null, 20046820, true);
                    steadyMove.GetComponentInChildren<Wings>().flightForce = 0.0001f;
                    // The tag is set through a lookup by the pooled name instead of through
                    // steadyMove.
                    MyPool.GetObject("不易摔倒").GetComponentInChildren<SpecialAbility>().tags =
                        new List<CharacterItem.Tag>()
                        {
                            new CharacterItem.Tag()
                            {
                                tagType = CharacterItem.TagType.Unlock, value = "齐天大圣"
                            }
                        };
                    // Init2 reads the "Mod" bundle through mod and fetches the three pooled moves
                    // by name, so this call must come after both steps above.
                    Init2(db);//Should only be runned after all gameobjects were loaded!
                } // Llaoding the assets bundle itself
            }
            public static void EditWeapons(GameObject weapon, Team team, Unit unit, MeleeWeapon melee,
                RangeWeapon range, LandfallContentDatabase db) // Edit weapons!
            {
            }

            /// <summary>
            /// This replaces material slot index of the first renderer that has one, then stops. Every
            /// other renderer keeps its material. Any TeamColor is destroyed first, so team
            /// recolouring cannot undo the new colour.
            /// </summary>
            public static void TryChangeColorbyindex(this GameObject gameObject,Color color, int index)
            {
                // A new Standard-shader material is built on every call, so each recoloured object
                // gets its own instance carrying the given colour, alpha included.
                Material mainmaterial = new Material(Shader.Find("Standard"));
                mainmaterial.SetColor("_Color", color);
                mainmaterial.SetFloat("_Mode", 3f);
                mainmaterial.SetInt("_SrcBlend", 5);
                mainmaterial.SetInt("_DstBlend", 10);
                mainmaterial.EnableKeyword("_ALPHABLEND_ON");
                mainmaterial.renderQueue = 3000;
                // Destroy takes effect at the end of the frame, so the TeamColor still exists
                // while the loop below runs.
                if (gameObject.GetComponentInChildren<TeamColor>())
                    UnityEngine.Object.Destroy(gameObject.GetComponentInChildren<TeamColor>());
                var renderers = gameObject.GetComponentsInChildren<Renderer>();
                for (int i = 0; i < renderers.Length; i++)
                {
                    // Renderer.materials returns a copy of the array, so the changed array must be
                    // assigned back for the new material to appear.
                    Material[] materials = renderers[i].materials;
                    // Example with index 1: a renderer with one slot is skipped, the next renderer
                    // with two slots gets slot 1 replaced, and the loop stops. If no renderer has
                    // at least index+1 slots, nothing changes.
                    if (index < materials.Length)
                    {
                        materials[index] = mainmaterial;
                        renderers[i].materials = materials;
                        break;
                    }
                }
            }
            /// <summary>
            /// Reads an embedded resource into a texture and wraps the whole texture in a sprite
            /// pivoted at its centre.
            /// </summary>
            public static Sprite GetSprite(string name)
            {
                // GetManifestResourceStream returns null for a name that is not embedded, and
                // reading Length from that null stream throws.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
                {
                    // The 4x4 size is only a starting value; LoadImage resizes the texture to the
                    // decoded image.
                    Texture2D tex = new Texture2D(4,4);
                    byte[] bytes = new byte[stream.Length];
                    stream.Read(bytes, 0, (int)stream.Length);
                    tex.LoadImage(bytes);
                    // The rect spans the whole texture, for example 0,0 to 256,128 for a 256x128
                    // image, with the pivot at (0.5, 0.5).
                    return Sprite.Create(tex, new Rect(0f, 0f, (float)tex.width, (float)tex.height),
                        new Vector2(0.5f, 0.5f));
                }

            }
            /// <summary>
            /// Removes every T on the object and its children, the root included; the guard only
            /// skips objects that have none. Destroy is deferred, so the components remain until
            /// the frame ends.
            /// </summary>
            public static void DestoryAll<T>(this GameObject game) where T : UnityEngine.Object
            {
                if(game.GetComponentInChildren<T>())
                    foreach (var item in game.GetComponentsInChildren<T>())
                    {
                        UnityEngine.Object.Destroy(item);
                }
            }

            /// <summary>
            /// Makes a pooled copy of the Halfling_Jump move under the given name and strips it so
            /// callers can attach their own behaviour. id defaults to 0.
            /// </summary>
            public static GameObject CreateNewMove(string name, int id = 0)
            {
                GameObject jump = MyPool.AddObject(name, SLMALoader.SDic["moves"]["Halfling_Jump"],
                    true, HideFlags.DontSave, null, id, false);
                UManager.DestoryAll<DodgeMove>(jump);
                // Only the first conditional event is cleared, and only its turn-on and continuous
                // events. Its conditions stay in place, so SetMoveConditionalValue can adjust
                // them. RemoveAllListeners drops listeners added at runtime, not those serialized
                // on the prefab.
                jump.GetComponentInChildren<ConditionalEvent>().events[0].turnOnEvent.RemoveAllListeners();
                jump.GetComponentInChildren<ConditionalEvent>().events[0].continuousEvent.RemoveAllListeners();
                return jump;
            }
            /// <summary>
            /// Sets value and valueType on every condition of the given type, not just the first
            /// one. If no condition has that type, a new one is appended.
            /// </summary>
            public static void SetMoveConditionalValue(this ConditionalEventInstance eventInstance, EventCondition.ConditionType type, EventCondition.ValueType valueType, float value)
            {
                bool found = false;
                foreach (var condition in eventInstance.conditions)
                {
                    if (condition.conditionType == type)
                    {
                        condition.valueType = valueType;
                        condition.value = value;
                        found = true;
                    }
                }

                if (!found)
                {
                    // conditions is an array, so it is grown through a list; two conditions with
                    // no match become three, with the new one last.
                    var conditions = eventInstance.conditions.ToList();
                    conditions.Add(new EventCondition()
                    {
                        conditionType = type,
                        valueType = valueType,
                        value = value
                    });
                    eventInstance.conditions = conditions.ToArray();
                }
            }
            /// <summary>
            /// Registers every database entity, blueprint and faction of a named bundle held by
            /// mod. Returns false when the mod has no bundle by that name and true otherwise.
            /// </summary>
            public static bool LoadAssetBundle(SLMABundleMod mod,string name)
            {
                AssetBundle bundle = mod.GetAssetBundle(name);
                if(!bundle)return false;
                foreach (var moditem in bundle.LoadAllAssets<GameObject>())
                {
                    if (moditem.GetComponentInChildren<IDatabaseEntity>() != null)
                    {
                        IDatabaseEntity entity = moditem.GetComponentInChildren<IDatabaseEntity>();
                        // The type checks below run in order and the first match wins. An entity
                        // of none of the five types keeps this fresh dictionary: its Add lands in
                        // a table no one keeps, the asset list still gains it, and no HelpLibrary
                        // table is written back.
                        Dictionary<DatabaseID, GameObject> table = new Dictionary<DatabaseID, GameObject>();

                        if (entity is WeaponItem)
                            table = HelpLibrary.m_weapons;
                        else if (entity is SpecialAbility)
                            table = HelpLibrary.m_combatMoves;
                        else if (entity is PropItem)
                            table = HelpLibrary.m_characterProps;
                        else if (entity is Unit)
                            table = HelpLibrary.m_unitBases;
                        else if (entity is ProjectileEntity)
                            table = HelpLibrary.m_projectiles;
                        Debug.Log("[FhpSlib]Load:"+moditem.GetComponentInChildren<IDatabaseEntity>().Entity.Name);
                        table.Add(moditem.GetComponentInChildren<IDatabaseEntity>().Entity.GUID, moditem.gameObject);
                        Dictionary<DatabaseID, UnityEngine.Object> assetlist =
                            (Dictionary<DatabaseID, UnityEngine.Object>) typeof(AssetLoader)
                                .GetField("m_nonStreamableAssets",
                                    BindingFlags.NonPublic | BindingFlags.Instance)
                                .GetValue(ContentDatabase.Instance().AssetLoader);
                        assetlist.Add(moditem.GetComponentInChildren<IDatabaseEntity>().Entity.GUID,
                            moditem.gameObject);
                        typeof(AssetLoader)
                            .GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance)
                            .SetValue(ContentDatabase.Instance().AssetLoader, assetlist);
                        if (entity is WeaponItem)
                            HelpLibrary.m_weapons = table;
                        else if (entity is SpecialAbility)
                            HelpLibrary.m_combatMoves = table;
                        else if (entity is PropItem)
                            HelpLibrary.m_characterProps = table;
                        else if (entity is Unit)
                            HelpLibrary.m_unitBases = table;
                        else if (entity is ProjectileEntity)
                            HelpLibrary.m_projectiles = table;
                    }
                }

                // Blueprints and factions are registered the same way, each into its own
                // HelpLibrary table and into the loader's asset list.
                foreach (var moditem in bundle.LoadAllAssets<UnitBlueprint>())
                {
                    Dictionary<DatabaseID, UnitBlueprint> table =  HelpLibrary.m_unitBlueprints;
                    table.Add(moditem.Entity.GUID, moditem);
                    Dictionary<DatabaseID, UnityEngine.Object> assetlist =
                        (Dictionary<DatabaseID, UnityEngine.Object>) typeof(AssetLoader)
                            .GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance)
                            .GetValue(ContentDatabase.Instance().AssetLoader);
                    assetlist.Add(moditem.Entity.GUID, moditem);
                    typeof(AssetLoader)
                        .GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance)
                        .SetValue(ContentDatabase.Instance().AssetLoader, assetlist);
                    HelpLibrary.m_unitBlueprints = table;
                }

                foreach (var moditem in bundle.LoadAllAssets<Faction>())
                {
                    Dictionary<DatabaseID, Faction> table =  HelpLibrary.m_factions;
                    table.Add(moditem.Entity.GUID, moditem);
                    Dictionary<DatabaseID, UnityEngine.Object> assetlist =
                        (Dictionary<DatabaseID, UnityEngine.Object>) typeof(AssetLoader)
                            .GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance)
                            .GetValue(ContentDatabase.Instance().AssetLoader);
                    assetlist.Add(moditem.Entity.GUID, moditem);
                    typeof(AssetLoader)
                        .GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance)
                        .SetValue(ContentDatabase.Instance().AssetLoader, assetlist);
                    HelpLibrary.m_factions = table;
                }
                return true;
            }

            /// <summary>
            /// Builds the unit from assets that Init registered and wires up its clone. It depends
            /// on mod being set and on the pooled moves that Init created under the names used
            /// here.
            /// </summary>
            public static void Init2(LandfallContentDatabase db)
            {
                // This prefab must carry at least two UnitSpawner components, because both are
                // pointed at the clone blueprint near the end.
                var fenshen = mod.GetAssetBundle("Mod").LoadAsset<GameObject>("大圣分身");

                mod.GetAssetBundle("Mod").LoadAsset<GameObject>("超级棒").AddComponent<SuperStick>();
                // The bundle's own blueprint of the same name is used only as the source of the
                // right weapon and the props.
                var bundleBlueprint = mod.GetAssetBundle("Mod").LoadAsset<UnitBlueprint>("齐天大圣");
                UnitBlueprint monkeyKing = SLMATool.CreateUnit("齐天大圣",faction:SLMALoader.SDic["factions"]["Secret"],  icon: mod.GetAssetBundle("Mod").LoadAsset<Sprite>("齐天大圣icon黑白"));
                
                monkeyKing.health = 1000;
                monkeyKing.UnitBase = mod.GetAssetBundle("Mod").LoadAsset<GameObject>("齐天大圣");
                monkeyKing.forceCost = 5000;
                monkeyKing.RightWeapon = bundleBlueprint.RightWeapon;
                monkeyKing.holdinigWithTwoHands = true;
                monkeyKing.m_props = bundleBlueprint.m_props;
                monkeyKing.massMultiplier = 5;
                monkeyKing.Entity.SetUnlockKey("MonkeyKing");
                monkeyKing.sizeMultiplier = 1.2f;
                // voiceBundle has to be assigned before the next two lines, because they read its
                // DeathRef and VocalRef.
                monkeyKing.voiceBundle = mod.GetAssetBundle("Mod").LoadAsset<VoiceBundle>("大圣Voice");
                SLMA.s.SetField(monkeyKing, "DeathRef", monkeyKing.voiceBundle.DeathRef);
                SLMA.s.SetField(monkeyKing, "VocalRef", monkeyKing.voiceBundle.VocalRef);

                // Validate runs after every stat and reference above has been assigned.
                monkeyKing.Validate();
                mod.GetAssetBundle("Mod").LoadAsset<GameObject>("火眼金睛发射").GetComponentInChildren<SpecialAbility>().Entity.SpriteIcon = mod.GetAssetBundle("Mod").LoadAsset<Sprite>("火眼金睛图标");
                mod.GetAssetBundle("Mod").LoadAsset<GameObject>("超级一棒").GetComponentInChildren<SpecialAbility>().Entity.SpriteIcon = mod.GetAssetBundle("Mod").LoadAsset<Sprite>("超级一棒");

                // Both armour moves share one icon sprite.
                MyPool.GetObject("猴王护甲").GetComponentInChildren<SpecialAbility>().Entity.SpriteIcon =
                    mod.GetAssetBundle("Mod").LoadAsset<Sprite>("盔甲技能图标");
                MyPool.GetObject("弹反护甲").GetComponentInChildren<SpecialAbility>().Entity.SpriteIcon =
                    mod.GetAssetBundle("Mod").LoadAsset<Sprite>("盔甲技能图标");
                // The clone is created from monkeyKing after Validate. The lines that follow then
                // set targeting, health, damage and child objects on each blueprint separately,
                // giving the clone 500 health against 1000 and a damage multiplier of 0.4.
                UnitBlueprint clone = SLMATool.CreateUnit("齐天大圣-分身",monkeyKing,icon: mod.GetAssetBundle("Mod").LoadAsset<Sprite>("齐天大圣icon黑白"));
                monkeyKing.targetingPriorityMultiplier = 0.8f;
                clone.targetingPriorityMultiplier = 1f;
                clone.health = 500;
                clone.damageMultiplier = 0.4f;
                // fenshen appears only in the king's list, together with both abilities, the
                // steady move and the king's armour.
                monkeyKing.objectsToSpawnAsChildren = new[]
                {
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("火眼金睛发射"),
                    mod.GetAssetBundle("Mod").LoadAsset<GameObject>("超级一棒"),
                    MyPool.GetObject("不易摔倒"),
                    MyPool.GetObject("猴王护甲"),
                    fenshen
                };
                // The clone's list has neither fenshen nor the king's abilities, so clones spawn
                // no further clones, and they carry the parry armour instead of the king's armour.
                clone.objectsToSpawnAsChildren = new[]
                {
                    MyPool.GetObject("不易摔倒"),
                    MyPool.GetObject("弹反护甲")
                };
                // Both spawners receive the clone, and indexing [1] requires at least two
                // UnitSpawner components on fenshen.
                fenshen.GetComponentsInChildren<UnitSpawner>()[0].unitBlueprint = clone;
                fenshen.GetComponentsInChildren<UnitSpawner>()[1].unitBlueprint = clone;

                // Rebuilds the Secret faction's unit list sorted by GetUnitCost(true), cheapest
                // first: costs 300, 5000 and 1200 become 300, 1200 and 5000. List.Sort is not
                // stable, so units of equal cost may swap places.
                List<UnitBlueprint> sortedUnits = new List<UnitBlueprint>();

                foreach (var item in SLMALoader.SDic["factions"]["Secret"].Units)
                {
                    sortedUnits.Add(item);
                }

                sortedUnits.Sort((UnitBlueprint unit1, UnitBlueprint unit2) => unit1.GetUnitCost(true).CompareTo(unit2.GetUnitCost(true)));
                SLMALoader.SDic["factions"]["Secret"].Units = sortedUnits.ToArray();
            }
    }
}
