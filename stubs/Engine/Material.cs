// Stand-in for UnityEngine.Material: a colour, a main texture and named float values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Made with no shader here; Unity's constructors need one.
    /// </summary>
    [Serializable]
    public class Material
    {
        public Color color = Color.white;
        public Texture mainTexture;
        [NonSerialized] internal readonly SortedDictionary<int, float> floats = new SortedDictionary<int, float>();

        public void SetFloat(int nameID, float value)
        {
            floats[nameID] = value;
        }

        public void SetFloat(string propertyName, float value)
        {
            SetFloat(Shader.PropertyToID(propertyName), value);
        }
    }
}
