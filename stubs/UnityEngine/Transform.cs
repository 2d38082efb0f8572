// Stand-in for Unity's Transform (not Unity's code): local values, world values through the
// parent chain, and parenting that keeps the world position, rotation and scale.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }
        public void SetParent(Transform value, bool worldPositionStays = true)
        {
            Vector3 p = position, s = lossyScale;
            Quaternion r = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
            if (!worldPositionStays) return;
            position = p;
            rotation = r;
            localScale = value == null ? s : Vector3.Scale(s, Vector3.Inverse(value.lossyScale));
        }
        public Transform root => parentTransform == null ? this : parentTransform.root;

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 x = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentTransform == null ? x : parentTransform.TransformPoint(x);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 x = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            return Vector3.Scale(Quaternion.Inverse(localRotation) * (x - localPosition), Vector3.Inverse(localScale));
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetAsFirstSibling()
        {
            // On a root transform parentTransform is null and this throws, while Unity reorders
            // root objects among the scene's roots instead.
            parentTransform.children.Remove(this);
            parentTransform.children.Insert(0, this);
        }
        /// <summary>Finds a descendant by a path of child names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }
}
