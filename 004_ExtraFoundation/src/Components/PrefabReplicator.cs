/*
 * Keeps count copies of prefab as children of this object, in edit mode as well as play mode.
 * Awake builds the copies. Update rebuilds everything when the prefab changes, replaces copies
 * that were destroyed, and grows or shrinks the array when count changes. Copies are tagged
 * EditorOnly and flagged not to be saved, so only the settings persist and the copies are rebuilt.
 */
using UnityEngine;
using CoreFoundation;
using CoreFoundation.Helpers;

namespace ExtraFoundation.Components
{
    [ExecuteInEditMode]
    [AddComponentMenu("MelvaLio/Extra/Prefab Replicator")]
    public class PrefabReplicator : MonoBehaviour
    {
        [SerializeField]
        private GameObject prefab = null;
        [SerializeField]
        private int count = 1;

        /// <summary>
        /// The prefab the current instances came from. It is set only after a successful build, so
        /// with no prefab or a count at or below zero, Update keeps calling ReplicateByPrefab.
        /// </summary>
        private GameObject lastPrefab = null;

        private GameObject[] instances = new GameObject[0];
        public GameObject[] Instances
        {
            get { return instances; }
        }

        private void Awake()
        {
            ReplicateByPrefab();
        }

        private void Update()
        {
            if (lastPrefab != prefab)
            {
                ReplicateByPrefab();
            }
            else
            {
                // 自动重新实例化
                for(int i = 0; i < instances.Length; i++)
                {
                    if(instances[i] == null)
                    {
                        instances[i] = Instantiate();
                    }
                }
                if(instances.Length == count)
                {
                    return;
                }
                ReplicateByCount();
            }
        }

        private void ReplicateByPrefab()
        {
            DestroyAll();
            if (prefab == null || count <= 0)
            {
                return;
            }
            instances = new GameObject[count];
            for (int i = 0; i < count; ++i)
            {
                instances[i] = Instantiate();
            }
            lastPrefab = prefab;
        }

        private void ReplicateByCount()
        {
            if(prefab == null || count <= 0)
            {
                DestroyAll();
                return;
            }
            // Shrinking destroys the surplus first: going from count 5 to 2 destroys indices 2 to
            // 4 and then resizes, while growing from 3 to 5 resizes and fills indices 3 and 4.
            for(int i = count; i < instances.Length; i++)
            {
                UObjectHelper.DestroyImmediate(instances[i]);
            }
            int originLength = instances.Length;
            System.Array.Resize(ref instances, count);
            for(int i = originLength; i < count; i++)
            {
                instances[i] = Instantiate();
            }
        }

        private void DestroyAll()
        {
            for (int i = 0; i < instances.Length; ++i)
            {
                UObjectHelper.DestroyImmediate(instances[i]);
            }
            instances = TArray<GameObject>.Empty;
        }

        private GameObject Instantiate()
        {
            GameObject go = UObjectHelper.Clone(prefab, transform) as GameObject;
            go.name = prefab.name;
            go.tag = "EditorOnly";
            go.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            return go;
        }
    }
}
