/*
 * Rebuilds this object's mesh from the shared meshes of the listed MeshFilters when the inspector
 * list changes. OnValidate compares Meshes with a hidden serialized copy kept from the last
 * rebuild. A change in length or membership builds a new combined mesh and updates that copy.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class MeshCombiner : MonoBehaviour {
    public MeshFilter[] Meshes = {};

    [SerializeField]
    [HideInInspector]
    MeshFilter[] prevMeshes = {};

    void OnValidate()
    {
        bool dirty = false;

        // Membership is checked in both directions and null slots are ignored, so reordering alone
        // does not rebuild: [A,B] to [B,A] stays clean, while [A,C] to [A,B] is dirty.
        if (prevMeshes.Length != Meshes.Length)
        {
            dirty = true;
        }
        else
        {
            foreach (MeshFilter filter in prevMeshes)
            {
                if (filter != null && Meshes.IndexOf(filter) < 0)
                {
                    dirty = true;
                    break;
                }
            }

            if (!dirty)
            {
                foreach (MeshFilter filter in Meshes)
                {
                    if (filter != null && prevMeshes.IndexOf(filter) < 0)
                    {
                        dirty = true;
                        break;
                    }
                }
            }
        }

        if (dirty)
        {
            prevMeshes = Meshes.ToArray();

            var mesh = new Mesh();
            // Null slots are dropped here, so the combine array holds only real filters.
            var filters = System.Array.FindAll(Meshes, f => f != null);
            var combine = new CombineInstance[filters.Length];

            for (var i = 0; i < filters.Length; ++i)
            {
                combine[i].mesh = filters[i].sharedMesh;
                // Matrices relative to this object place each source mesh in the combined mesh
                // where it sits in the scene.
                combine[i].transform = transform.worldToLocalMatrix * filters[i].transform.localToWorldMatrix;
            }

            GetComponent<MeshFilter>().mesh = mesh;
            GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
        }
    }
}
