// Plain stand-in for the game: the types the plug-in names, with the members it uses, and the
// game's start-up (GameStartup.Run) with its stock content from GameContent.txt. Not the game:
// nothing is simulated beyond what the plug-in's code reads and the three methods it patches.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using DM;
using Landfall.TABS;
using Landfall.TABS.GameState;
using Landfall.TABS.UnitEditor;
using Landfall.TABS.Workshop;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class DataHandler : MonoBehaviour
{
    public float health = 100f;
    public float maxHealth = 100f;
    public float immunityForSeconds;
    public float lifeTime;
    public bool Dead;
    public HealthHandler healthHandler;
    public Rigidbody mainRig;
    public Transform head;

    private void Update() => lifeTime += Time.deltaTime;
}

public class MeleeWeapon : MonoBehaviour
{
    public bool isSwinging;
    public void StopSwing() => isSwinging = false;
}

public class RangeWeapon : MonoBehaviour
{
    public GameObject ObjectToSpawn;
    public DataHandler connectedData;

    /// <summary>Spawns ObjectToSpawn at the position, facing the direction.</summary>
    public GameObject Attack(Vector3 position, Rigidbody target, Vector3 direction)
    {
        var spawned = Object.Instantiate(ObjectToSpawn, position, Quaternion.identity);
        if (spawned.GetComponent<MoveTransform>()) spawned.GetComponent<MoveTransform>().velocity = direction;
        return spawned;
    }
}

public class GooglyEye : MonoBehaviour
{
    public enum EyeState { Open, Closed, Dead }

    public Transform pupil;
    public EyeState currentState;
    public void SetState(EyeState state) => currentState = state;
}

public abstract class Move : MonoBehaviour
{
    public abstract void DoMove(Rigidbody enemyWeapon, Rigidbody enemyTorso, DataHandler targetData);
}

public class ShootPosition : MonoBehaviour { }

public class MoveTransform : MonoBehaviour
{
    public Vector3 velocity;
}

public class RaycastTrail : MonoBehaviour
{
    public int ignoredFrames;
}

public class SettingsInstance
{
    public int currentValue;
}

public static class Bugs
{
    public static bool _DLC_ACTIVATED;
}

namespace DM
{
    public class ContentDatabase
    {
        private static ContentDatabase instance;
        public LandfallContentDatabase LandfallContentDatabase { get; } = new LandfallContentDatabase();
        public AssetLoader AssetLoader { get; } = new AssetLoader();
        public static ContentDatabase Instance() => instance ??= new ContentDatabase();
    }

    /// <summary>The game's content tables, private as in the game: the modding library reads them by reflection.</summary>
    public class LandfallContentDatabase
    {
        private Dictionary<DatabaseID, GameObject> m_weapons = new Dictionary<DatabaseID, GameObject>();
        private Dictionary<DatabaseID, GameObject> m_projectiles = new Dictionary<DatabaseID, GameObject>();
        private Dictionary<DatabaseID, GameObject> m_characterProps = new Dictionary<DatabaseID, GameObject>();
        private Dictionary<DatabaseID, GameObject> m_combatMoves = new Dictionary<DatabaseID, GameObject>();
        private Dictionary<DatabaseID, GameObject> m_unitBases = new Dictionary<DatabaseID, GameObject>();
        private Dictionary<DatabaseID, UnitBlueprint> m_unitBlueprints = new Dictionary<DatabaseID, UnitBlueprint>();
        private Dictionary<DatabaseID, Faction> m_factions = new Dictionary<DatabaseID, Faction>();
        private Dictionary<DatabaseID, VoiceBundle> m_voiceBundles = new Dictionary<DatabaseID, VoiceBundle>();
    }

    public class AssetLoader
    {
        private Dictionary<DatabaseID, Object> m_nonStreamableAssets = new Dictionary<DatabaseID, Object>();
    }
}

namespace Landfall.TABS.GameState
{
    public enum GameState { MainMenuState, PlacementState, BattleState }

    public class GameStateManager
    {
        public GameState GameState;
    }
}

namespace Landfall.TABS.Workshop
{
    public class CustomContentLoaderModIO
    {
        public void QuickRefresh() { }
    }
}

namespace Landfall.TABS.UnitEditor
{
    public class UnitEditorManager : MonoBehaviour
    {
        public UnitBaseWrapper[] UnitBases = new UnitBaseWrapper[0];

        public class UnitBaseWrapper
        {
            public string BaseDisplayName;
            public Sprite BaseIcon;
            public UnitBlueprint UnitBaseBlueprint;
            public CharacterItem.UnitBaseRestrictions UnitBaseRestriction;
        }
    }
}

namespace Landfall.TABS
{
    public enum Team { Red, Blue }

    public enum DamageType { Default, Magic, Fire }

    public readonly record struct DatabaseID(int Value)
    {
        private static int next = 1 << 30;
        public static DatabaseID NewID() => new DatabaseID(next++);
    }

    public class DatabaseEntity
    {
        public DatabaseID GUID;
        public string Name;
        public Sprite SpriteIcon;
        public string UnlockKey;
        public void SetUnlockKey(string key) => UnlockKey = key;
    }

    public interface IDatabaseEntity
    {
        DatabaseEntity Entity { get; }
    }

    public class Unit : MonoBehaviour, IDatabaseEntity
    {
        public DatabaseEntity Entity { get; set; } = new DatabaseEntity();
        public Team Team;
        public DataHandler data;
        public bool dead;
        public float damageTaken, damageDealt;

        private void Awake() => data = data ? data : GetComponentInChildren<DataHandler>();
        public bool WasDamaged(Unit attacker, Rigidbody hitRig) => false;
        public void WasDamaged(float damage) => damageTaken += damage;
        public void DealDamage(float damage) => damageDealt += damage;
    }

    public class HealthHandler : MonoBehaviour
    {
        private Unit unit;
        private DataHandler data;
        private GameStateManager m_gameStateManager;
        private SettingsInstance m_bugUnitsDying = new SettingsInstance();
        public bool isInvulnerable;
        public bool isRestrictedInGameMode;
        public Action takeDamageAction;
        public int damageFeedbacks;

        private void Awake()
        {
            unit = GetComponentInParent<Unit>();
            data = unit.data;
            data.healthHandler = this;
        }

        /// <summary>In battle, takes the damage off health and dies at 0 or less.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TakeDamage(float damage, Vector3 direction, Unit damager = null, DamageType damageType = DamageType.Default)
        {
            m_gameStateManager ??= ServiceLocator.GetService<GameStateManager>();
            if (m_gameStateManager.GameState != GameState.GameState.BattleState || isInvulnerable || data.Dead) return;
            takeDamageAction?.Invoke();
            unit.WasDamaged(damage);
            if (damager) damager.DealDamage(damage);
            data.health -= damage;
            if (data.health <= 0f) Die(damager);
            else DamageFeedback(damage);
        }

        public void Die(Unit damager = null)
        {
            data.Dead = true;
            unit.dead = true;
        }

        private void DamageFeedback(float damage) => damageFeedbacks++;
    }

    public class ProjectileHit : MonoBehaviour
    {
        private MoveTransform move;
        private RaycastTrail trail;
        private TeamHolder teamHolder;
        public float damage = 50f;
        public float blockPoweredNeeded = 10f;

        private void Awake()
        {
            move = GetComponent<MoveTransform>();
            trail = GetComponent<RaycastTrail>();
            teamHolder = GetComponent<TeamHolder>();
        }

        /// <summary>Damages the unit it hit.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Hit(RaycastHit sentHit, float multiplier)
        {
            Unit target = sentHit.transform.GetComponentInParent<Unit>();
            if (target) target.data.healthHandler.TakeDamage(damage * multiplier, move ? move.velocity : Vector3.zero);
        }
    }

    public class CollisionWeapon : MonoBehaviour
    {
        private MeleeWeapon meleeWeapon;
        private Rigidbody rig;
        private DataHandler connectedData;
        public float damage = 40f;

        private void Awake()
        {
            meleeWeapon = GetComponent<MeleeWeapon>();
            rig = GetComponent<Rigidbody>();
            connectedData = GetComponentInParent<DataHandler>();
        }

        /// <summary>Damages the unit it hit.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnCollisionEnter(Collision collision)
        {
            Unit target = collision.gameObject.GetComponentInParent<Unit>();
            if (target) target.data.healthHandler.TakeDamage(damage, rig ? rig.velocity : Vector3.zero, GetComponentInParent<Unit>());
        }
    }

    public class TeamHolder : MonoBehaviour
    {
        public Team team;
        public GameObject spawner;
    }

    public class RemoveAfterSeconds : MonoBehaviour
    {
        public float seconds;
        private float elapsed;

        private void Update()
        {
            elapsed += Time.deltaTime;
            if (elapsed >= seconds) Destroy(gameObject);
        }
    }

    public class CharacterItem : MonoBehaviour, IDatabaseEntity
    {
        public enum TagType { Unlock, Hidden }
        public enum UnitBaseRestrictions { None, Humanoid }

        public class Tag
        {
            public TagType tagType;
            public string value;
        }

        public DatabaseEntity Entity { get; set; } = new DatabaseEntity();
        public List<Tag> tags = new List<Tag>();
    }

    public class WeaponItem : CharacterItem { }
    public class PropItem : CharacterItem { }
    public class SpecialAbility : CharacterItem { }
    public class PropItemData { }

    public class ProjectileEntity : MonoBehaviour, IDatabaseEntity
    {
        public DatabaseEntity Entity { get; set; } = new DatabaseEntity();
    }

    public class TeamColor : MonoBehaviour
    {
        public Material redMaterial;
        public Material blueMaterial;
        public int materialID;
    }

    public class EyeSpawner : MonoBehaviour
    {
        public GameObject eyeObject;
    }

    public class UnitSpawner : MonoBehaviour
    {
        public UnitBlueprint unitBlueprint;
    }

    public class Wings : MonoBehaviour
    {
        public float flightForce;
    }

    public class DodgeMove : MonoBehaviour { }

    public class EventCondition
    {
        public enum ConditionType { Distance, SelfHealth, TargetHealth }
        public enum ValueType { Under, Over }

        public ConditionType conditionType;
        public ValueType valueType;
        public float value;
    }

    public class ConditionalEventInstance
    {
        public EventCondition[] conditions = new EventCondition[0];
        public UnityEvent turnOnEvent = new UnityEvent();
        public UnityEvent continuousEvent = new UnityEvent();
    }

    public class ConditionalEvent : MonoBehaviour
    {
        public ConditionalEventInstance[] events = new ConditionalEventInstance[0];
    }

    public class UnitBlueprint : ScriptableObject, IDatabaseEntity
    {
        public DatabaseEntity Entity { get; set; } = new DatabaseEntity();
        public GameObject UnitBase;
        public GameObject RightWeapon;
        public GameObject[] m_props = new GameObject[0];
        public GameObject[] objectsToSpawnAsChildren = new GameObject[0];
        public float health = 100f;
        public float forceCost;
        public bool holdinigWithTwoHands;
        public float massMultiplier = 1f;
        public float sizeMultiplier = 1f;
        public float targetingPriorityMultiplier = 1f;
        public float damageMultiplier = 1f;
        public VoiceBundle voiceBundle;
        public string DeathRef;
        public string VocalRef;

        public float GetUnitCost(bool includeTeamCost = true) => forceCost;
        public void Validate() { }
    }

    public class Faction : ScriptableObject, IDatabaseEntity
    {
        public DatabaseEntity Entity { get; set; } = new DatabaseEntity();
        public UnitBlueprint[] Units = new UnitBlueprint[0];
    }

    public class VoiceBundle : ScriptableObject, IDatabaseEntity
    {
        public DatabaseEntity Entity { get; set; } = new DatabaseEntity();
        public string DeathRef;
        public string VocalRef;
    }

    public class SoundBankCategory : ScriptableObject { }

    public class SoundBank : ScriptableObject
    {
        public SoundBankCategory[] Categories = new SoundBankCategory[0];
    }

    public class SoundPlayer
    {
        public SoundBank soundBank;
    }

    public interface ISaveLoaderService { }

    public class SaveLoader : ISaveLoaderService { }

    public class ServiceLocator : MonoBehaviour
    {
        private readonly List<object> services = new List<object>();

        public void Register(object service) => services.Add(service);

        public static T GetService<T>() where T : class =>
            FindObjectOfType<ServiceLocator>()?.services.OfType<T>().FirstOrDefault();
    }

    /// <summary>Stand-in only: the game's start-up. It loads the stock content into the content
    /// database, makes the service locator and registers the two scenes the plug-in hooks.</summary>
    public static class GameStartup
    {
        private static bool started;

        public static void Run()
        {
            if (started) return;
            started = true;
            var content = AssetBundle.LoadFromStream(typeof(GameStartup).Assembly.GetManifestResourceStream("gamecontent"));
            foreach (var go in content.LoadAllAssets<GameObject>())
            {
                var entity = go.GetComponent<IDatabaseEntity>();
                string table = entity is WeaponItem ? "m_weapons" : entity is SpecialAbility ? "m_combatMoves"
                    : entity is Unit ? "m_unitBases" : entity is ProjectileEntity ? "m_projectiles" : entity is PropItem ? "m_characterProps" : null;
                if (table != null) Register(table, entity.Entity.GUID, go);
            }
            foreach (var asset in content.LoadAllAssets<UnitBlueprint>()) Register("m_unitBlueprints", asset.Entity.GUID, asset);
            foreach (var asset in content.LoadAllAssets<Faction>()) Register("m_factions", asset.Entity.GUID, asset);
            foreach (var asset in content.LoadAllAssets<VoiceBundle>()) Register("m_voiceBundles", asset.Entity.GUID, asset);

            var jump = content.LoadAsset<GameObject>("Halfling_Jump").GetComponent<ConditionalEvent>();
            jump.events = new[] { new ConditionalEventInstance { conditions = new[] { new EventCondition { conditionType = EventCondition.ConditionType.Distance, value = 5f } } } };
            jump.events[0].turnOnEvent.AddListener(() => Debug.Log("Halfling_Jump jumps"));
            jump.events[0].continuousEvent.AddListener(() => { });

            var locator = new GameObject("ServiceLocator").AddComponent<ServiceLocator>();
            locator.Register(new SaveLoader());
            locator.Register(new GameStateManager { GameState = GameState.GameState.MainMenuState });
            locator.Register(new SoundPlayer { soundBank = content.LoadAsset<SoundBank>("GameSounds") });
            locator.Register(new CustomContentLoaderModIO());

            SceneManager.RegisterScene("UnitCreator_GamepadUI", () => new GameObject("UnitEditor").AddComponent<UnitEditorManager>().UnitBases = new[]
            {
                new UnitEditorManager.UnitBaseWrapper
                {
                    BaseDisplayName = "Humanoid",
                    UnitBaseBlueprint = content.LoadAsset<UnitBlueprint>("CustomWobbler"),
                    UnitBaseRestriction = CharacterItem.UnitBaseRestrictions.Humanoid
                }
            });
            SceneManager.RegisterScene("05_AsiaTemple_VC", () => new GameObject("Temple"));
        }

        private static void Register(string table, DatabaseID id, Object asset)
        {
            var db = ContentDatabase.Instance();
            var field = typeof(LandfallContentDatabase).GetField(table, BindingFlags.NonPublic | BindingFlags.Instance);
            ((System.Collections.IDictionary)field.GetValue(db.LandfallContentDatabase))[id] = asset;
            ((Dictionary<DatabaseID, Object>)typeof(AssetLoader).GetField("m_nonStreamableAssets", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(db.AssetLoader))[id] = asset;
        }
    }
}
