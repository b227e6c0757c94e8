/*
 * Tests bundled prefabs by instantiating them from Plugin.Bundle, then advancing time with
 * Engine.RunFrame and Engine.RunFor and checking scale, trails, health and projectiles at fixed
 * time marks. The homing and eye tests place their units at x = ±1000, away from the origin where
 * other tests spawn units.
 */
using System.Linq;
using Landfall.TABS;
using Landfall.TABS.GameState;
using UnityEngine;
using Xunit;

public class ComponentTests
{
    static GameObject Staff() => Object.Instantiate(Plugin.Bundle.LoadAsset<GameObject>("齐天大圣金箍棒"));

    [Fact]
    public void Staff_trails_follow_the_swing()
    {
        Plugin.Load();
        var staff = Staff();
        var trails = staff.GetComponentsInChildren<TrailRenderer>();
        // Trails stay off until the MeleeWeapon reports a swing and turn on within one frame of
        // it.
        Engine.RunFrame();
        Assert.All(trails, t => Assert.False(t.emitting));
        staff.GetComponent<MeleeWeapon>().isSwinging = true;
        Engine.RunFrame();
        Assert.All(trails, t => Assert.True(t.emitting));
    }

    [Fact]
    public void Staff_grows_on_a_swing_with_a_cooldown_and_can_be_cancelled()
    {
        Plugin.Load();
        var staff = Staff();
        Engine.RunFrame();
        staff.GetComponent<MeleeWeapon>().isSwinging = true;
        // While isSwinging stays true, the scale is about 2.5 at 1 s and back near 1 at 2 s. It is
        // still near 1 at 4.4 s and growing again by 5 s, so a cooldown ends between those two
        // marks.
        Engine.RunFor(1f);
        Assert.InRange(staff.transform.localScale.x, 2.5f, 2.6f);
        Engine.RunFor(1f);
        Assert.InRange(staff.transform.localScale.x, 1f, 1.1f);
        Engine.RunFor(2.4f);
        Assert.InRange(staff.transform.localScale.x, 1f, 1.1f);
        Engine.RunFor(0.6f);
        float grown = staff.transform.localScale.x;
        Assert.InRange(grown, 1.5f, 2.1f);
        // Cancelling holds the scale at its current value rather than returning it to 1.
        staff.GetComponent<WeaponScaleChange>().CancelScale();
        Engine.RunFor(0.5f);
        Assert.Equal(grown, staff.transform.localScale.x);
    }

    [Fact]
    public void Super_stick_homes_on_the_nearest_enemy_and_strikes_it()
    {
        Plugin.Load();
        Plugin.SetState(GameState.BattleState);
        var at = new Vector3(1000, 0, 0);
        var owner = Plugin.Unit(Team.Blue, at);
        var enemy = Plugin.Unit(Team.Red, at + new Vector3(0, 0, 5));
        var friend = Plugin.Unit(Team.Blue, at + new Vector3(0, 0, 6));
        Plugin.Unit(Team.Red, at + new Vector3(0, 0, 30));
        // The stick should pick the enemy 5 units away over the teammate at 6 and the enemy at 30.
        var stick = Object.Instantiate(Plugin.Bundle.LoadAsset<GameObject>("超级棒"), at, Quaternion.identity);
        stick.GetComponent<TeamHolder>().team = Team.Blue;
        stick.GetComponent<TeamHolder>().spawner = owner.gameObject;

        Engine.RunFrame();
        // After one frame the stick has moved close to the enemy and is still growing. It reaches
        // 1.6 by 1.1 s without dealing damage, then strikes for 100 with knockback within the next
        // 0.2 s.
        Assert.InRange(stick.transform.localScale.x, 0.1f, 1.59f);
        Assert.True(Vector3.Distance(stick.transform.position, enemy.transform.position) < 4.5f);
        Engine.RunFor(1.1f);
        Assert.Equal((1.6f, 1000f), (stick.transform.localScale.x, enemy.data.health));
        Engine.RunFor(0.2f);
        Assert.Equal((900f, 1000f), (enemy.data.health, friend.data.health));
        Assert.NotEqual(0f, enemy.data.mainRig.velocity.magnitude);
        Engine.RunFor(6.5f);
        // A destroyed Unity object converts to false, so these asserts show the stick outlives the
        // enemy and disappears about 7.8–8.1 s after spawning.
        Assert.True(stick);
        Assert.True(enemy.dead);
        Engine.RunFor(0.3f);
        Assert.False(stick);
    }

    [Fact]
    public void Fire_eyes_shoot_from_each_pupil_and_recover()
    {
        Plugin.Load();
        var unit = Plugin.Unit(Team.Blue, new Vector3(-1000, 0, 0));
        var white = new Color(1, 1, 1);
        var pupils = Enumerable.Range(0, 2).Select(i =>
        {
            // Two GooglyEye children on the head, each with a pupil that has a white material, are
            // what the move arms.
            var eye = Plugin.Child(unit.data.head.gameObject, "eye").AddComponent<GooglyEye>();
            eye.pupil = Plugin.Child(eye.gameObject, "pupil").transform;
            eye.pupil.gameObject.AddComponent<MeshRenderer>().materials = new[] { new Material(Shader.Find("Standard")) { color = white } };
            return eye.pupil;
        }).ToArray();
        var move = Object.Instantiate(Plugin.Bundle.LoadAsset<GameObject>("火眼金睛发射"), unit.transform).GetComponent<火眼金睛>();
        Engine.RunFrame();
        Assert.All(pupils, p => Assert.Same(move.projectile, p.GetComponent<RangeWeapon>().ObjectToSpawn));

        int Shots() => Object.FindObjectsOfType<ProjectileEntity>().Count(p => p.name == "火眼金睛(Clone)");
        Color Colour(Transform pupil) => pupil.GetComponent<Renderer>().materials[0].color;
        int shots = Shots();
        var torso = Plugin.Unit(Team.Red, new Vector3(-1000, 0, 10)).data.mainRig;
        // Two DoMove calls, each followed by a frame, make exactly two forward-moving shots. They
        // tint both pupils (2, 2, 0), and the pupils return to white within 3 s.
        move.DoMove(null, torso, null);
        Engine.RunFrame();
        move.DoMove(null, torso, null);
        Engine.RunFrame();
        Assert.Equal(shots + 2, Shots());
        Assert.All(Object.FindObjectsOfType<MoveTransform>().Where(m => m.name == "火眼金睛(Clone)"), m => Assert.Equal(Vector3.forward, m.velocity));
        Assert.All(pupils, p => Assert.Equal(new Color(2, 2, 0), Colour(p)));
        Engine.RunFor(3f);
        Assert.All(pupils, p => Assert.Equal(white, Colour(p)));
    }
}
