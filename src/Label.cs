using UnityEngine;
using TMPro;

/// <summary>
/// Start and Update are empty; the component adds nothing at runtime.
/// </summary>
public class Label : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
