/*
 * Static helpers that recolor or replace the materials on arrays of renderers, copy an array into
 * a List, and offset a Vector3 by separate amounts.
 */
using System.Collections.Generic;
using UnityEngine;

public static class STool
{
    public static void RendererColorChanger(Renderer[] renderers, Color color)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            // Unity's materials getter returns per-renderer instances, so the color change applies
            // to each renderer's own copies and not to the shared assets.
            foreach (Material material in renderers[i].materials)
            {
                material.color = color;
            }
        }
    }

    /// <summary>
    /// An empty array gives an empty list, and a null array throws when the loop starts.
    /// </summary>
    public static List<T> ToList<T>(T[] ts)
    {
        List<T> list = new List<T>();
        foreach (T item in ts)
        {
            list.Add(item);
        }
        return list;
    }

    /// <summary>
    /// These overloads repeat the Renderer version for arrays typed as MeshRenderer or
    /// SkinnedMeshRenderer.
    /// </summary>
    public static void RendererColorChanger(MeshRenderer[] renderers, Color color)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            foreach (Material material in renderers[i].materials)
            {
                material.color = color;
            }
        }
    }

    public static void RendererColorChanger(SkinnedMeshRenderer[] renderers, Color color)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            foreach (Material material in renderers[i].materials)
            {
                material.color = color;
            }
        }
    }

    public static void RendererColorChanger(Renderer[] renderers, Material[] materials)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            // Every renderer is given the same materials array, so its order maps to each
            // renderer's submeshes by index.
            renderers[i].materials = materials;
        }
    }

    public static void RendererColorChanger(MeshRenderer[] renderers, Material[] materials)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].materials = materials;
        }
    }

    public static void RendererColorChanger(SkinnedMeshRenderer[] renderers, Material[] materials)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].materials = materials;
        }
    }

    /// <summary>
    /// Each axis is offset separately; for example (1,2,3) with x=0, y=1, z=0 gives (1,3,3).
    /// </summary>
    public static Vector3 AddV3(Vector3 vector3, float x, float y, float z)
    {
        return new Vector3(vector3.x + x, vector3.y + y, vector3.z + z);
    }
}
