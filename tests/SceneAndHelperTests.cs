/*
 * Checks the plug-in's effects on game scenes and its helper extensions. The editor, temple, move
 * and second-bundle tests call Plugin.Load and read the registries it fills. The colour, destroy
 * and condition tests build their own objects. Some helpers take effect only at frame end, so
 * those tests call Engine.RunFrame before asserting.
 */
using System.IO;
using System.Linq;
using System.Text;
using FhpSLib;
using Landfall.TABS;
using Landfall.TABS.UnitEditor;
using MonkeyKing;
using SLMA.UPool;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneAndHelperTests
{
    [Fact]
    public void Unit_editor_lists_the_bundle_bases()
    {
        Plugin.Load();
        var monkeyBase = Plugin.Bundle.LoadAsset<GameObject>("齐天大圣");
        // The icon is set before the scene loads, so the editor's entry can be compared against
        // this exact sprite.
        monkeyBase.GetComponent<Unit>().Entity.SpriteIcon = Plugin.Bundle.LoadAsset<Sprite>("齐天大圣icon黑白");
        UnitBlueprint wobbler = SLMALoader.SDic["blueprints"]["CustomWobbler"];
        var editor = SceneManager.LoadScene("UnitCreator_GamepadUI").GetRootGameObjects()
            .Select(g => g.GetComponent<UnitEditorManager>()).Single(m => m);
        // The bundle base is listed after the game's Humanoid, in that order.
        Assert.Equal(new[] { "Humanoid", "齐天大圣" }, editor.UnitBases.Select(b => b.BaseDisplayName));
        var added = editor.UnitBases[1];
        Assert.Same(monkeyBase.GetComponent<Unit>().Entity.SpriteIcon, added.BaseIcon);
        Assert.Equal(CharacterItem.UnitBaseRestrictions.None, added.UnitBaseRestriction);
        // The added entry gets a blueprint of its own. The CustomWobbler blueprint is not reused,
        // and its base stays Humanoid.
        Assert.NotSame(wobbler, added.UnitBaseBlueprint);
        Assert.Same(monkeyBase, added.UnitBaseBlueprint.UnitBase);
        Assert.Equal("Humanoid", wobbler.UnitBase.name);
    }

    [Fact]
    public void Temple_gets_the_unlock_object()
    {
        Plugin.Load();
        var core = SceneManager.LoadScene("05_AsiaTemple_VC").GetRootGameObjects().Single(g => g.name == "Core");
        Assert.Equal(Vector3.zero, core.transform.position);
        // The unlock object is instantiated as the first child of the Core root, which stays at
        // the origin.
        Assert.Equal("Unlock(Clone)", core.transform.GetChild(0).name);
    }

    [Fact]
    public void TryChangeColorbyindex_replaces_the_slot_of_the_first_renderer_that_has_it()
    {
        var go = new GameObject("coloured");
        go.AddComponent<TeamColor>();
        var first = go.AddComponent<MeshRenderer>();
        first.materials = new[] { new Material(Shader.Find("Standard")) };
        var second = Plugin.Child(go, "child").AddComponent<MeshRenderer>();
        var kept = new Material(Shader.Find("Standard"));
        second.materials = new[] { kept, new Material(Shader.Find("Standard")) };
        var clear = new Color(1, 0, 0, 0.5f);
        // Slot 1 exists only on the second renderer. The first renderer's single material keeps
        // its colour, and the second renderer's slot 0 stays the same material.
        go.TryChangeColorbyindex(clear, 1);
        Engine.RunFrame();
        Assert.NotEqual(clear, first.materials[0].color);
        Assert.Same(kept, second.materials[0]);
        // With alpha 0.5, the replaced slot ends up in render queue 3000 as well as taking the
        // colour.
        Assert.Equal((clear, 3000), (second.materials[1].color, second.materials[1].renderQueue));
        // TeamColor is removed from the object by the end of the frame.
        Assert.False(go.GetComponent<TeamColor>());
    }

    [Fact]
    public void DestoryAll_removes_every_component_of_the_type_at_the_frame_end()
    {
        var go = new GameObject("moves");
        go.AddComponent<DodgeMove>();
        Plugin.Child(go, "child").AddComponent<DodgeMove>();
        go.DestoryAll<DodgeMove>();
        // Right after the call, both components, on the root and on the child, still exist.
        // Removal happens only at the frame end.
        Assert.Equal(2, go.GetComponentsInChildren<DodgeMove>().Length);
        Engine.RunFrame();
        Assert.Empty(go.GetComponentsInChildren<DodgeMove>());
    }

    [Fact]
    public void CreateNewMove_strips_a_copy_of_the_jump()
    {
        Plugin.Load();
        GameObject jump = SLMALoader.SDic["moves"]["Halfling_Jump"];
        var move = UManager.CreateNewMove("TestMove", 123);
        Engine.RunFrame();
        Assert.Same(move, MyPool.GetObject("TestMove"));
        // The number passed to CreateNewMove becomes the move's entity GUID, here 123.
        Assert.Equal(new DatabaseID(123), move.GetComponent<SpecialAbility>().Entity.GUID);
        Assert.Null(move.GetComponent<DodgeMove>());
        // Stripping touches only the copy. The jump keeps its DodgeMove and one listener on each
        // event, while the copy has none.
        Assert.NotNull(jump.GetComponent<DodgeMove>());
        var copied = move.GetComponent<ConditionalEvent>().events[0];
        var original = jump.GetComponent<ConditionalEvent>().events[0];
        Assert.Equal((0, 0), (copied.turnOnEvent.ListenerCount, copied.continuousEvent.ListenerCount));
        Assert.Equal((1, 1), (original.turnOnEvent.ListenerCount, original.continuousEvent.ListenerCount));
    }

    [Fact]
    public void SetMoveConditionalValue_overwrites_every_match_or_appends()
    {
        var instance = new ConditionalEventInstance
        {
            conditions = new[]
            {
                new EventCondition { conditionType = EventCondition.ConditionType.Distance, value = 1 },
                new EventCondition { conditionType = EventCondition.ConditionType.SelfHealth, value = 2 },
                new EventCondition { conditionType = EventCondition.ConditionType.Distance, value = 3 }
            }
        };
        // Both Distance conditions, at indexes 0 and 2, take value 7 and type Over. SelfHealth
        // keeps its value of 2.
        instance.SetMoveConditionalValue(EventCondition.ConditionType.Distance, EventCondition.ValueType.Over, 7);
        Assert.Equal(new[] { 7f, 2f, 7f }, instance.conditions.Select(c => c.value));
        Assert.Equal(EventCondition.ValueType.Over, instance.conditions[2].valueType);
        // No TargetHealth condition exists, so one is appended, growing the array from 3 to 4.
        instance.SetMoveConditionalValue(EventCondition.ConditionType.TargetHealth, EventCondition.ValueType.Under, 5);
        Assert.Equal((4, EventCondition.ConditionType.TargetHealth, 5f), (instance.conditions.Length, instance.conditions[3].conditionType, instance.conditions[3].value));
    }

    [Fact]
    public void LoadAssetBundle_registers_a_second_bundle()
    {
        Plugin.Load();
        // Five assets with ids 30001 to 30005, one of each kind the loader registers: weapon,
        // move, unit base, blueprint and faction.
        var text = "GameObject 测试棒 #30001\n  WeaponItem\nGameObject 测试招 #30002\n  SpecialAbility\nGameObject 测试兵体 #30003\n  Unit\n"
            + "UnitBlueprint 测试兵 #30004 UnitBase=测试兵体\nFaction 测试阵营 #30005 Units=测试兵\n";
        var bundle = AssetBundle.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        UManager.mod.AddAssetBundle("Second", bundle);
        // LoadAssetBundle returns true for a bundle that was added to the mod.
        Assert.True(UManager.LoadAssetBundle(UManager.mod, "Second"));
        Assert.Same(bundle.LoadAsset<GameObject>("测试棒"), HelpLibrary.m_weapons[new DatabaseID(30001)]);
        Assert.Same(bundle.LoadAsset<GameObject>("测试招"), HelpLibrary.m_combatMoves[new DatabaseID(30002)]);
        Assert.Same(bundle.LoadAsset<GameObject>("测试兵体"), HelpLibrary.m_unitBases[new DatabaseID(30003)]);
        Assert.Same(bundle.LoadAsset<UnitBlueprint>("测试兵"), HelpLibrary.m_unitBlueprints[new DatabaseID(30004)]);
        Assert.Same(bundle.LoadAsset<Faction>("测试阵营"), HelpLibrary.m_factions[new DatabaseID(30005)]);
        // Each of the five ids must also be present in the asset loader map.
        Assert.All(Enumerable.Range(30001, 5), id => Assert.True(Plugin.AssetMap().ContainsKey(new DatabaseID(id))));
        // A name never added to the mod makes LoadAssetBundle return false.
        Assert.False(UManager.LoadAssetBundle(UManager.mod, "Missing"));
    }
}
