/*
 * A trigger volume that refills the energy of any Player-tagged object entering it, up to that
 * character's maxEnergy.
 */
using UnityEngine;

public class EnergyRefill : MonoBehaviour
{

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player")
        {
            CharacterController controller = other.gameObject.GetComponent<CharacterController>();
            controller.SetCurrentEnergy(controller.maxEnergy);
        }
    }
}
