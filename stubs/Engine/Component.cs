// Stand-in for UnityEngine.Component: the link between a script and its GameObject.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] private GameObject owner;

        internal void Attach(GameObject go)
        {
            owner = go;
        }

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        public string tag
        {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public new string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public bool CompareTag(string other)
        {
            return owner.CompareTag(other);
        }

        public T GetComponent<T>() where T : class
        {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) where T : class
        {
            return owner.GetComponentInChildren<T>(includeInactive);
        }

        public override string ToString()
        {
            return owner is null ? GetType().Name : owner.name + " (" + GetType().Name + ")";
        }
    }
}
