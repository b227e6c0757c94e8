/*
 * Checks, in one test, that loading the plug-in registers the bundle's weapon, moves, unit base,
 * sound and voice assets in the game's lookup tables, and builds the hero blueprint and its clone.
 * Plugin.Load runs startup once. The asserts then read shared static state: the HelpLibrary maps,
 * the asset loader map, the SLMALoader dictionaries and MyPool.
 */
using System.Linq;
using System.Reflection;
using FhpSLib;
using Landfall.TABS;
using MonkeyKing;
using SLMA.UPool;
using UnityEngine;
using Xunit;

public class LoadTests
{
    [Fact]
    public void Loader_registers_the_bundle_and_builds_the_hero_and_his_clone()
    {
        // Load returns early after the first call, so this test gets the same loaded state
        // whichever test class runs first.
        Plugin.Load();
        var bundle = Plugin.Bundle;

        var staff = bundle.LoadAsset<GameObject>("齐天大圣金箍棒");
        var staffId = staff.GetComponent<WeaponItem>().Entity.GUID;
        // The staff must be the very same object in the weapon map and in the asset loader map,
        // keyed by the GUID on its WeaponItem entity.
        Assert.Same(staff, HelpLibrary.m_weapons[staffId]);
        Assert.Same(staff, Plugin.AssetMap()[staffId]);
        Assert.True(staff.GetComponent<WeaponTrail>() && staff.GetComponent<WeaponScaleChange>());

        var eyes = bundle.LoadAsset<GameObject>("火眼金睛发射").GetComponent<火眼金睛>();
        Assert.Same(bundle.LoadAsset<GameObject>("火眼金睛"), eyes.projectile);
        Assert.Equal(new Color(2, 2, 0), eyes.targetColor);

        GameObject humanoid = SLMALoader.SDic["bases"]["Humanoid"];
        var monkeyBase = bundle.LoadAsset<GameObject>("齐天大圣");
        // The base shares the game Humanoid's red material and eye object by reference, and uses
        // material slot 2.
        Assert.Same(humanoid.GetComponent<TeamColor>().redMaterial, monkeyBase.GetComponent<TeamColor>().redMaterial);
        Assert.Equal(2, monkeyBase.GetComponent<TeamColor>().materialID);
        Assert.Same(humanoid.GetComponent<EyeSpawner>().eyeObject, monkeyBase.GetComponent<EyeSpawner>().eyeObject);
        // UManager.bases must hold exactly this one Unit, so registering the base twice would fail
        // here.
        Assert.Equal(new[] { monkeyBase.GetComponent<Unit>() }, UManager.bases);

        Assert.Contains(bundle.LoadAsset<SoundBankCategory>("大圣"), ServiceLocator.GetService<SoundPlayer>().soundBank.Categories);
        var voice = bundle.LoadAsset<VoiceBundle>("大圣Voice");
        // The voice bundle map is private, so reflection reads it from the content database.
        var voices = (System.Collections.IDictionary)typeof(DM.LandfallContentDatabase)
            .GetField("m_voiceBundles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(HelpLibrary.landfallContentDatabase);
        Assert.Same(voice, voices[voice.Entity.GUID]);

        var light = MyPool.GetObject("弹反护甲");
        var heavy = MyPool.GetObject("猴王护甲");
        Assert.Equal(50, light.GetComponent<MonkeyArmor>().armorhealth);
        Assert.Equal(100, heavy.GetComponent<MonkeyKingArmor>().armorhealth);
        Assert.Same(heavy, HelpLibrary.m_combatMoves[new DatabaseID(20046819)]);
        Assert.Equal("齐天大圣", light.GetComponent<SpecialAbility>().tags.Single(t => t.tagType == CharacterItem.TagType.Unlock).value);
        Assert.Equal(0.0001f, MyPool.GetObject("不易摔倒").GetComponent<Wings>().flightForce);

        Faction secret = SLMALoader.SDic["factions"]["Secret"];
        var hero = secret.Units.Single(u => u.name == "齐天大圣");
        var source = bundle.LoadAsset<UnitBlueprint>("齐天大圣");
        // Five blueprint values are compared as one tuple, so a failure shows all of them
        // together.
        Assert.Equal((1000f, 5000f, "MonkeyKing", 5), (hero.health, hero.GetUnitCost(true), hero.Entity.UnlockKey, hero.objectsToSpawnAsChildren.Length));
        Assert.Same(source.RightWeapon, hero.RightWeapon);
        Assert.Same(source.m_props, hero.m_props);
        Assert.Equal((voice.DeathRef, voice.VocalRef), (hero.DeathRef, hero.VocalRef));
        // The faction's unit list must be in ascending cost order with the 5000-cost hero in it.
        Assert.Equal(secret.Units.OrderBy(u => u.GetUnitCost(true)), secret.Units);

        var spawners = bundle.LoadAsset<GameObject>("大圣分身").GetComponentsInChildren<UnitSpawner>();
        var clone = spawners[0].unitBlueprint;
        // Both spawners share one blueprint. Its health of 500 is half the hero's 1000.
        Assert.Same(clone, spawners[1].unitBlueprint);
        Assert.Equal(("齐天大圣-分身", 500f, 0.4f, 2), (clone.name, clone.health, clone.damageMultiplier, clone.objectsToSpawnAsChildren.Length));
    }
}
