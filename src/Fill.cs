/*
 * Reads and writes the fill amount of the UI Image on this GameObject. The Image is cached in
 * Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class Fill : MonoBehaviour
{
    Image image;

    private void Awake()
    {
        image = GetComponent<Image>();
    }
    public float GetFillAmount()
    {
        return image.fillAmount;
    }

    public void SetFillAmount(float newFillAmount)
    {
        image.fillAmount = newFillAmount;
    }

}
