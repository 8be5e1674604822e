/*
 * A trigger that swaps which of two objects, the capsule or the mesh, is active each time a
 * Player-tagged collider enters it.
 */
using UnityEngine;

public class MeshSwapper : MonoBehaviour
{
    [SerializeField] private GameObject capsule;
    [SerializeField] private GameObject mesh;
    public void SwapMesh()
    {
        // Only the capsule's own active flag decides the direction; after one swap the two objects
        // are always in opposite states, even if both started the same.
        if (capsule.activeSelf)
        {
            capsule.SetActive(false);
            mesh.SetActive(true);
        }
        else
        {
            capsule.SetActive(true);
            mesh.SetActive(false);
        }
    }

            void OnTriggerEnter(Collider other){
            if(other.gameObject.tag == "Player"){
                SwapMesh();
            }
    }
}
