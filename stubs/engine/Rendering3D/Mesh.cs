// Stand-in for UnityEngine.Mesh, CombineInstance, MeshFilter and StaticBatchingUtility: meshes keep their bounds, and a
// combined mesh keeps the bounds of each part it was made from (MeshCollider reads them as its boxes).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine {
    public sealed class Mesh : Object {
        Bounds? boundsValue;
        List<Bounds> parts;                       // null until CombineMeshes: the mesh is then one part, its own bounds
        readonly List<Bounds> single = new List<Bounds> { new Bounds() };
        internal int version;

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        // A blank mesh stands for the unit cube the game's block meshes are.
        public Bounds bounds { get => boundsValue ?? new Bounds(Vector3.zero, Vector3.one); set { boundsValue = value; version++; } }

        internal List<Bounds> Parts {
            get {
                if (parts != null) return parts;
                single[0] = bounds;
                return single;
            }
        }

        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true, false);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData) {
            var list = new List<Bounds>();
            foreach (var ci in combine ?? new CombineInstance[0]) {
                if (ci.mesh == null) continue;
                foreach (var part in ci.mesh.Parts) list.Add(useMatrices ? Transformed(part, ci.transform) : part);
            }
            parts = list;
            if (list.Count == 0) boundsValue = new Bounds(Vector3.zero, Vector3.zero);
            else {
                var b = list[0];
                for (int i = 1; i < list.Count; i++) b.Encapsulate(list[i]);
                boundsValue = b;
            }
            version++;
        }

        static Bounds Transformed(Bounds b, Matrix4x4 m) {
            Vector3 e = b.extents;
            Vector3 ax = m.MultiplyVector(new Vector3(e.x, 0, 0)), ay = m.MultiplyVector(new Vector3(0, e.y, 0)), az = m.MultiplyVector(new Vector3(0, 0, e.z));
            var ext = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            return new Bounds(m.MultiplyPoint3x4(b.center), ext * 2f);
        }
    }

    public struct CombineInstance {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class MeshFilter : Component {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public static class StaticBatchingUtility {
        public static void Combine(GameObject staticBatchRoot) { }
    }
}

namespace UnityEngine.Rendering {
    public enum IndexFormat { UInt16, UInt32 }
    public enum ShadowCastingMode { Off, On }
}
