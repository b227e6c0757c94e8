/*
 * Checks the STool helpers on fresh renderers. The colour overloads of RendererColorChanger tint
 * every material, and the material overloads assign one shared array. ToList keeps its input
 * order, and AddV3 adds offsets per axis. Each test builds its own objects and needs no plug-in
 * loading.
 */
using UnityEngine;
using Xunit;

public class SToolTests
{
    static Material[] Materials(int count)
    {
        var materials = new Material[count];
        // Each slot gets its own Material instance, so a colour set on one slot is not shared by
        // another.
        for (int i = 0; i < count; i++) materials[i] = new Material(Shader.Find("Standard"));
        return materials;
    }

    static T Renderer<T>(int materials) where T : Renderer
    {
        var renderer = new GameObject("r").AddComponent<T>();
        renderer.materials = Materials(materials);
        return renderer;
    }

    [Fact]
    public void Colour_overloads_colour_every_material_of_every_renderer()
    {
        var red = new Color(1, 0, 0);
        // A mixed Renderer array and the typed MeshRenderer and SkinnedMeshRenderer arrays below
        // exercise each overload once.
        var renderers = new Renderer[] { Renderer<MeshRenderer>(2), Renderer<SkinnedMeshRenderer>(1) };
        STool.RendererColorChanger(renderers, red);
        var meshes = new[] { Renderer<MeshRenderer>(2) };
        STool.RendererColorChanger(meshes, red);
        var skins = new[] { Renderer<SkinnedMeshRenderer>(3) };
        STool.RendererColorChanger(skins, red);
        foreach (var renderer in new Renderer[] { renderers[0], renderers[1], meshes[0], skins[0] })
            Assert.All(renderer.materials, m => Assert.Equal(red, m.color));
    }

    [Fact]
    public void Material_overloads_give_every_renderer_the_same_array()
    {
        var shared = Materials(2);
        // The renderers start with one and three materials. Only replacing the whole array makes
        // them equal to the two-element shared array.
        var renderers = new Renderer[] { Renderer<MeshRenderer>(1), Renderer<SkinnedMeshRenderer>(3) };
        STool.RendererColorChanger(renderers, shared);
        var meshes = new[] { Renderer<MeshRenderer>(1) };
        STool.RendererColorChanger(meshes, shared);
        var skins = new[] { Renderer<SkinnedMeshRenderer>(1) };
        STool.RendererColorChanger(skins, shared);
        foreach (var renderer in new Renderer[] { renderers[0], renderers[1], meshes[0], skins[0] })
            Assert.Equal(shared, renderer.materials);
    }

    [Fact]
    public void ToList_keeps_the_order_and_AddV3_offsets_each_axis()
    {
        Assert.Equal(new[] { 3, 1, 2 }, STool.ToList(new[] { 3, 1, 2 }));
        Assert.Empty(STool.ToList(new string[0]));
        var sum = STool.AddV3(new Vector3(1, 2, 3), 10, 20, 30);
        // Each axis is offset separately: 1+10, 2+20 and 3+30 give 11, 22 and 33.
        Assert.Equal((11f, 22f, 33f), (sum.x, sum.y, sum.z));
    }
}
