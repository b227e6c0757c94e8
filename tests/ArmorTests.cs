/*
 * Runs the two armor assets through the shared Plugin harness: each test loads the plugin, sets a
 * game state and spawns an armored unit. It then applies damage directly, or fires bare projectile
 * and weapon objects at the unit, and checks health, velocity and effect counts.
 */
using System.Linq;
using Landfall.TABS;
using Landfall.TABS.GameState;
using UnityEngine;
using Xunit;

public class ArmorTests
{
    /// <summary>
    /// Counts only clones of the hit effect that are playing, so tests compare against a count
    /// taken just before the hit, not zero.
    /// </summary>
    static int HitEffects() => Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name == "弹反特效(Clone)" && p.isPlaying);

    [Fact]
    public void Armor_cancels_or_soaks_damage()
    {
        Plugin.Load();
        Plugin.SetState(GameState.BattleState);
        var light = Plugin.Unit(Team.Red, Vector3.zero, "弹反护甲");
        // This armor absorbs 40 completely, but 60 goes through in full (1000 → 940), so there is
        // a cut-off between these values, not a proportional cut.
        light.data.healthHandler.TakeDamage(40, Vector3.zero);
        Assert.Equal(1000, light.data.health);
        light.data.healthHandler.TakeDamage(60, Vector3.zero);
        Assert.Equal(940, light.data.health);

        var heavy = Plugin.Unit(Team.Red, Vector3.zero, "猴王护甲");
        // The heavy armor lets 30 of 130 through with one damage feedback and absorbs the next 80
        // entirely, but 1100 still kills.
        heavy.data.healthHandler.TakeDamage(130, Vector3.zero);
        Assert.Equal((970f, 1), (heavy.data.health, heavy.data.healthHandler.damageFeedbacks));
        heavy.data.healthHandler.TakeDamage(80, Vector3.zero);
        Assert.Equal(970, heavy.data.health);
        heavy.data.healthHandler.TakeDamage(1100, Vector3.zero);
        Assert.True(heavy.dead && heavy.data.Dead);
    }

    [Fact]
    public void King_armor_keeps_the_game_guards()
    {
        Plugin.Load();
        var unit = Plugin.Unit(Team.Red, Vector3.zero, "猴王护甲");
        // Each hit meets a different game guard (placement state, isInvulnerable, then lifeTime
        // 0.1), and health must stay at 1000 through all three.
        Plugin.SetState(GameState.PlacementState);
        unit.data.healthHandler.TakeDamage(500, Vector3.zero);
        Plugin.SetState(GameState.BattleState);
        unit.data.healthHandler.isInvulnerable = true;
        unit.data.healthHandler.TakeDamage(500, Vector3.zero);
        unit.data.healthHandler.isInvulnerable = false;
        unit.data.lifeTime = 0.1f;
        unit.data.healthHandler.TakeDamage(500, Vector3.zero);
        Assert.Equal(1000, unit.data.health);
    }

    [Fact]
    public void Armor_deflects_projectiles_it_is_strong_enough_for()
    {
        Plugin.Load();
        Plugin.SetState(GameState.BattleState);
        var unit = Plugin.Unit(Team.Red, Vector3.zero, "弹反护甲");
        var projectile = new GameObject("projectile");
        var move = projectile.AddComponent<MoveTransform>();
        var trail = projectile.AddComponent<RaycastTrail>();
        projectile.AddComponent<TeamHolder>();
        var hit = projectile.AddComponent<ProjectileHit>();
        hit.damage = 60;
        hit.blockPoweredNeeded = 50;
        move.velocity = new Vector3(0, 0, 10);
        var raycastHit = new RaycastHit { transform = unit.data.mainRig.transform, normal = new Vector3(0, 0, -1) };
        int effects = HitEffects();

        hit.Hit(raycastHit, 1f);
        // The deflected shot reverses and slows from z = 10 to about −2 to −4, and its trail
        // ignores 3 frames.
        Assert.InRange(move.velocity.z, -4f, -2f);
        Assert.Equal((3, effects + 1, 1000f), (trail.ignoredFrames, HitEffects(), unit.data.health));

        // One point above the armor's limit, the same shot lands its full 60 damage and plays no
        // new effect.
        hit.blockPoweredNeeded = 51;
        hit.Hit(raycastHit, 1f);
        Assert.Equal((940f, effects + 1), (unit.data.health, HitEffects()));
    }

    [Fact]
    public void Armor_stops_enemy_swings_only()
    {
        Plugin.Load();
        Plugin.SetState(GameState.BattleState);
        var unit = Plugin.Unit(Team.Red, Vector3.zero, "弹反护甲");
        var collision = new Collision { gameObject = unit.data.mainRig.gameObject, contacts = new[] { new ContactPoint() } };
        int effects = HitEffects();
        // Only the blue enemy's swing is stopped; the red teammate keeps swinging, and one effect
        // plays in total.
        foreach (var team in new[] { Team.Blue, Team.Red })
        {
            var weapon = Plugin.Child(Plugin.Unit(team, Vector3.zero).gameObject, "sword");
            var melee = weapon.AddComponent<MeleeWeapon>();
            melee.isSwinging = true;
            weapon.AddComponent<CollisionWeapon>().OnCollisionEnter(collision);
            Assert.Equal(team == Team.Red, melee.isSwinging);
        }
        Assert.Equal(effects + 1, HitEffects());
    }
}
