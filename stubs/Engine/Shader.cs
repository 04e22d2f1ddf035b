// Stand-in for UnityEngine.Shader: property names to ids.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Shader
    {
        private static readonly List<string> names = new List<string>();

        public static int PropertyToID(string name)
        {
            lock (names)
            {
                int id = names.IndexOf(name);
                if (id < 0)
                {
                    names.Add(name);
                    id = names.Count - 1;
                }
                return id;
            }
        }

        internal static string NameOf(int id)
        {
            lock (names)
            {
                return id >= 0 && id < names.Count ? names[id] : id.ToString();
            }
        }
    }
}
