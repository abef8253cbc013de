// Stand-in for the Unity engine's meshes, renderers, lights, audio and physics (not the engine, no
// rendering or sound): they keep what is set on them; Physics.Raycast tests box colliders and
// AudioSource.PlayClipAtPoint prints one line.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private readonly List<int[]> _triangles = new();

        public Vector3[] vertices = Array.Empty<Vector3>();
        public Vector3[] normals = Array.Empty<Vector3>();
        public Bounds bounds;
        public int subMeshCount = 1;

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh >= subMeshCount) throw new IndexOutOfRangeException("Submesh index is out of bounds.");
            while (_triangles.Count <= submesh) _triangles.Add(Array.Empty<int>());
            _triangles[submesh] = triangles;
        }

        public void RecalculateBounds()
        {
            bounds = new Bounds(vertices.FirstOrDefault(), Vector3.zero);
            foreach (var vertex in vertices) bounds.Encapsulate(vertex);
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader in this stub, whereas Unity returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public sealed class Material : Object
    {
        public Shader shader;
        public Color color;

        public Material(Shader shader) { this.shader = shader; }
    }

    public sealed class Sprite : Object { }

    public sealed class PhysicMaterial : Object { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = Array.Empty<Material>();
        public Material sharedMaterial => sharedMaterials.FirstOrDefault()!;
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        public Color startColor;
        public Color endColor;
    }

    public sealed class Light : Behaviour
    {
        public Color color;
        public float intensity = 1f;
    }

    public sealed class AudioClip : Object
    {
        public int channels;
        internal float[] data = Array.Empty<float>();

        /// <summary>
        /// frequency and stream are dropped in this stub, whereas a Unity clip keeps its frequency,
        /// so the sample rate read by AudioLoader has no effect here.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, channels = channels, data = new float[lengthSamples * channels] };

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples * channels, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) =>
            Console.WriteLine($"[audio] {clip.name} at {position} volume {volume:0.00}");
    }

    public sealed class Rigidbody : Component
    {
        public float mass = 1f;
        public Vector3 angularVelocity;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public PhysicMaterial? sharedMaterial;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
    }

    public static class Physics
    {
        public static Vector3 gravity = new(0f, -9.81f, 0f);

        /// <summary>Tests the active, enabled, non-trigger box colliders on the mask's layers,
        /// skipping one whose box holds the ray's origin.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            var found = false;
            direction = direction.normalized;
            // Only box colliders are tested and queryTriggerInteraction is never read, unlike
            // Unity, which tests every collider type and reports triggers when Collide is passed.
            foreach (var box in EngineLoop.Colliders(layerMask))
            {
                var t = box.transform;
                // The ray in the box's local space: the same parameter measures world distance.
                var o = t.InverseTransformPoint(origin) - box.center;
                var d = t.InverseTransformPoint(origin + direction) - box.center - o;
                var half = box.size * 0.5f;
                float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { half.x, half.y, half.z };
                if (Math.Abs(o.x) <= half.x && Math.Abs(o.y) <= half.y && Math.Abs(o.z) <= half.z) continue;

                float enter = 0f, exit = maxDistance;
                var axis = -1;
                var sign = 0f;
                for (var i = 0; i < 3 && enter <= exit; i++)
                {
                    if (Math.Abs(ds[i]) < 1e-9f)
                    {
                        if (Math.Abs(os[i]) > hs[i]) exit = -1f;
                        continue;
                    }
                    float t1 = (-hs[i] - os[i]) / ds[i], t2 = (hs[i] - os[i]) / ds[i];
                    if (Math.Min(t1, t2) > enter) { enter = Math.Min(t1, t2); axis = i; sign = t1 < t2 ? -1f : 1f; }
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (axis < 0 || enter > exit || (found && enter >= hitInfo.distance)) continue;

                var localNormal = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
                hitInfo = new RaycastHit { point = origin + direction * enter, normal = (t.rotation * localNormal).normalized, distance = enter };
                found = true;
            }
            return found;
        }
    }
}
