// Stand-in for the engine's LayerMask (UnityEngine): a 32-bit layer mask and the project's layer names.
// The engine's built-in layers keep their numbers; any other layer name gets the next free user layer
// (8..31) the first time it is asked for, so the same name always answers the same number.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (layers)
            {
                int layer;
                if (layers.TryGetValue(layerName, out layer)) return layer;
                layer = 8 + layers.Count - 5;
                if (layer > 31) return -1;
                layers[layerName] = layer;
                return layer;
            }
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }
    }
}
