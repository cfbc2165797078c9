// Stand-in for UnityEngine.LayerMask and the project's layer table (Tags and Layers settings), which
// the host fills in with LayerMask.SetLayerNames.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] defaultNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        private static readonly string[] names = NewTable();

        private int mask;

        public int value
        {
            get => mask;
            set => mask = value;
        }

        public static implicit operator int(LayerMask layerMask) => layerMask.mask;

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask result;
            result.mask = intVal;
            return result;
        }

        /// <summary>
        /// Host: sets the project's layer names by index (0..31), as in Unity's Tags and Layers settings. The table
        /// starts again from the built-in layers (0 Default, 1 TransparentFX, 2 Ignore Raycast, 4 Water, 5 UI); a
        /// null entry keeps that slot's built-in name and an empty string leaves the slot unnamed.
        /// </summary>
        public static void SetLayerNames(params string[] namesByIndex)
        {
            string[] fresh = NewTable();
            Array.Copy(fresh, names, names.Length);
            if (namesByIndex == null) return;
            for (int i = 0; i < namesByIndex.Length && i < names.Length; i++)
            {
                if (namesByIndex[i] != null) names[i] = namesByIndex[i];
            }
        }

        /// <summary>The layer index of the name, or -1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] == layerName) return i;
            }
            return -1;
        }

        /// <summary>The mask with the bit of every named layer set; unknown names are skipped.</summary>
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int result = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1) result |= 1 << layer;
            }
            return result;
        }

        private static string[] NewTable()
        {
            string[] table = new string[32];
            for (int i = 0; i < table.Length; i++) table[i] = i < defaultNames.Length ? defaultNames[i] : "";
            return table;
        }
    }
}
