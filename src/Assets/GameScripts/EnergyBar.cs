/*
 * Each frame, copies the character's current energy and shows it as the fill fraction of an image
 * mask.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyBar : MonoBehaviour
{
    [ExecuteInEditMode]
    public int max;
    public float current;

    [SerializeField] private Image mask;
    [SerializeField] private CharacterController character;

    void Update()
    {
        current = character.GetCurrentEnergy();
        GetCurrentFill();
    }

    void GetCurrentFill()
    {
        // The int max is promoted to float, so 50 of 100 gives 0.5 rather than 0.
        mask.fillAmount = current / max;
    }
}
