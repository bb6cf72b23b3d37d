// Stand-in for the EZ Object Pools asset (namespace EZObjectPools): plain, not the vendor's code.
// A real pool: clones of a template, inactive while free, handed out by activating one.
using System.Collections.Generic;
using UnityEngine;

namespace EZObjectPools
{
    public class EZObjectPool : MonoBehaviour
    {
        private GameObject template;
        private int size;
        private bool autoResize;
        // The clones made so far; they may be moved under other parents while in use.
        private readonly List<GameObject> clones = new List<GameObject>();

        // Makes the pool on its own new GameObject named poolName. With instantiateImmediate the
        // size clones are made at once, else when asked for. Shared pools are not kept apart here.
        public static EZObjectPool CreateObjectPool(GameObject template, string poolName, int size, bool autoResize, bool instantiateImmediate, bool shared)
        {
            GameObject holder = new GameObject(poolName);
            EZObjectPool pool = holder.AddComponent<EZObjectPool>();
            pool.template = template;
            pool.size = size;
            pool.autoResize = autoResize;
            if (instantiateImmediate)
            {
                for (int i = 0; i < size; i++)
                {
                    pool.MakeClone();
                }
            }
            return pool;
        }

        // Hands out a free (inactive) clone placed at position/rotation and activated. When none is
        // free, a new one is made if the pool may grow (or is not yet full); else false and null.
        public bool TryGetNextObject(Vector3 position, Quaternion rotation, out GameObject obj)
        {
            clones.RemoveAll(c => c == null);
            obj = null;
            foreach (GameObject clone in clones)
            {
                if (!clone.activeSelf)
                {
                    obj = clone;
                    break;
                }
            }
            if (obj == null && (autoResize || clones.Count < size))
            {
                obj = MakeClone();
            }
            if (obj == null)
            {
                return false;
            }
            obj.transform.position = position;
            obj.transform.rotation = rotation;
            obj.SetActive(true);
            return true;
        }

        private GameObject MakeClone()
        {
            GameObject clone = Instantiate(template, transform);
            clone.SetActive(false);
            clones.Add(clone);
            return clone;
        }
    }
}
