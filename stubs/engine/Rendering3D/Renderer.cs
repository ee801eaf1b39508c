// Stand-in for UnityEngine.Renderer, MeshRenderer, LineRenderer, Material and Shader: plain; renderers keep the values the code sets, material colours and shader keywords are not kept (nothing reads them).
using UnityEngine.Rendering;

namespace UnityEngine {
    public class Renderer : Component {
        Material ownCopy;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        // As in Unity, reading material gives this renderer its own copy of the shared material.
        public Material material {
            get {
                if (sharedMaterial != null && !ReferenceEquals(sharedMaterial, ownCopy)) {
                    ownCopy = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    sharedMaterial = ownCopy;
                }
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer {
        Vector3[] points = new Vector3[0];
        public int positionCount {
            get => points.Length;
            set { var p = new Vector3[Mathf.Max(0, value)]; System.Array.Copy(points, p, Mathf.Min(points.Length, p.Length)); points = p; }
        }
        public Vector3 GetPosition(int index) => points[index];
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < points.Length; i++) points[i] = positions[i]; }
    }

    public class Material : Object {
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { name = source.name; shader = source.shader; }

        public Shader shader { get; set; }
        public void SetColor(string name, Color value) { }
        public void SetFloat(string name, float value) { }
        public void DisableKeyword(string keyword) { }
    }

    public sealed class Shader : Object {
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
    }
}
