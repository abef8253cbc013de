using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace BlackridgeArmory.Assets;

internal sealed class LoadedMesh
{
    public LoadedMesh(Mesh mesh, string[] materialIds)
    {
        Mesh = mesh;
        MaterialIds = materialIds;
    }

    public Mesh Mesh { get; }
    /// <summary>One material id per submesh.</summary>
    public string[] MaterialIds { get; }
}

/// <summary>
/// Reads the plug-in's .brmesh files (little-endian): "BRMS"; int32 vertex count; the positions
/// and then the normals (3 float32 each); int32 submesh count; per submesh its material id
/// (BinaryWriter string), int32 index count and the triangle indices (int32).
/// </summary>
internal static class MeshLoader
{
    private static readonly Dictionary<string, LoadedMesh> Cache = new();

    /// <summary>The plug-in's assets folder, beside its DLL.</summary>
    public static string AssetPath(string file) =>
        Path.Combine(Path.GetDirectoryName(Plugin.Instance.Info.Location)!, "assets", file);

    /// <summary>Throws on a missing or malformed file; callers catch and log.</summary>
    public static LoadedMesh Load(string file)
    {
        if (Cache.TryGetValue(file, out var cached))
        {
            return cached;
        }

        using var reader = new BinaryReader(File.OpenRead(AssetPath(file)));
        if (new string(reader.ReadChars(4)) != "BRMS")
        {
            throw new InvalidDataException($"{file} is not a .brmesh file.");
        }

        var vertices = new Vector3[reader.ReadInt32()];
        var normals = new Vector3[vertices.Length];
        for (var i = 0; i < vertices.Length; i++)
        {
            vertices[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        for (var i = 0; i < normals.Length; i++)
        {
            normals[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        var mesh = new Mesh { name = Path.GetFileNameWithoutExtension(file), vertices = vertices, normals = normals };
        var materialIds = new string[reader.ReadInt32()];
        mesh.subMeshCount = materialIds.Length;
        for (var submesh = 0; submesh < materialIds.Length; submesh++)
        {
            materialIds[submesh] = reader.ReadString();
            var triangles = new int[reader.ReadInt32()];
            for (var i = 0; i < triangles.Length; i++)
            {
                triangles[i] = reader.ReadInt32();
            }

            mesh.SetTriangles(triangles, submesh);
        }

        mesh.RecalculateBounds();
        return Cache[file] = new LoadedMesh(mesh, materialIds);
    }
}
