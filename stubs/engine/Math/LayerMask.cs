// Stand-in for UnityEngine.LayerMask (a bit mask of layers, with the layer name table).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    [Serializable]
    public struct LayerMask {
        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        // Unity's built-in layers.
        static readonly Dictionary<string, int> BuiltIn = new Dictionary<string, int> {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
        };
        // Project layers (the project's Tags and Layers settings); others add names here.
        public static readonly Dictionary<string, int> Layers = new Dictionary<string, int>();

        public static int NameToLayer(string layerName) {
            if (layerName == null) return -1;
            if (BuiltIn.TryGetValue(layerName, out int layer)) return layer;
            return Layers.TryGetValue(layerName, out layer) ? layer : -1;
        }
    }
}
