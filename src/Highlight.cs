/*
 * Turns a UI Image's highlight off and on by swapping its color between fully clear and the color
 * captured in Awake. Any color other than clear counts as highlighted.
 */
using UnityEngine;
using UnityEngine.UI;

public class Highlight : MonoBehaviour
{
    Image image;
    Color initialColor;

    private void Awake()
    {
        image = GetComponent<Image>();
        initialColor = image.color;
    }
    public bool isHighlightImageActive()
    {
        if (image.color != Color.clear) return true;
        else return false;
    }

    public void DeHighlight()
    {
        image.color = Color.clear;
    }

    public void ReHighlight()
    {
        image.color = initialColor;
    }
}
