/*
 * Hands out one Material per id string, built on first request on the shader chosen in Initialize
 * and coloured from a fixed table, with grey for unknown ids, so every renderer asking for the
 * same id shares one instance. Initialize clears the cache so that materials are rebuilt on the
 * new shader.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BlackridgeArmory.Assets;

/// <summary>
/// One shared material per material id, on the donor gun's shader.
/// </summary>
internal static class MaterialLibrary
{
    private static readonly Dictionary<string, Color> Colors = new()
    {
        ["steel"] = new Color(0.55f, 0.57f, 0.6f, 1f),
        ["polymer"] = new Color(0.13f, 0.13f, 0.14f, 1f),
        ["wood"] = new Color(0.45f, 0.26f, 0.12f, 1f),
        ["brass"] = new Color(0.8f, 0.63f, 0.3f, 1f)
    };

    private static readonly Color UnknownGrey = new(0.5f, 0.5f, 0.5f, 1f);
    private static readonly Dictionary<string, Material> Materials = new();
    private static Shader? _shader;

    /// <summary>Keeps the donor's shader, or the Standard shader when there is no donor material.</summary>
    public static void Initialize(Material? donorMaterial)
    {
        _shader = donorMaterial != null ? donorMaterial.shader : Shader.Find("Standard");
        Materials.Clear();
    }

    /// <summary>
    /// Keeps order and duplicates: the ids steel, steel, brass give three slots, and the first two
    /// hold the same material.
    /// </summary>
    public static Material[] ResolveMaterials(IEnumerable<string> materialIds) => materialIds.Select(Resolve).ToArray();

    private static Material Resolve(string id)
    {
        if (!Materials.TryGetValue(id, out var material))
        {
            // Falls back to the Standard shader if Resolve runs before Initialize.
            material = new Material(_shader ??= Shader.Find("Standard"))
            {
                name = $"Blackridge_{id}",
                color = Colors.TryGetValue(id, out var color) ? color : UnknownGrey
            };
            Materials[id] = material;
        }

        return material;
    }
}
