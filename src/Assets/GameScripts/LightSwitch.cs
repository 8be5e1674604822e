/*
 * A trigger that switches a light on or off whenever a Player-tagged collider enters it.
 */
using UnityEngine;

public class LightSwitch : MonoBehaviour
{
    [SerializeField] private Light globalLight;
    public void ToggleLight()
    {
        // Any nonzero intensity counts as on, so 0.5 becomes 0 and 0 becomes 1.
        if(globalLight.intensity == 0)
        {
            globalLight.intensity = 1;
        }
        else
        {
            globalLight.intensity = 0;
        }
    }

    void OnTriggerEnter(Collider other){
            if(other.gameObject.tag == "Player"){
                ToggleLight();
            }
    }
}
