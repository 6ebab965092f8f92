/*
 * Holds two score text fields and shows or hides a loading screen object on request.
 */
using UnityEngine;
using TMPro;

public class ScoreUI : MonoBehaviour
{
    //VARIABLES
    public TMP_Text p1_score;
    public TMP_Text p2_score;
    public GameObject loadingScreen;

    public void OnLoadingScreen()
    {
        loadingScreen.SetActive(true);
    }
    public void OnNotLoadingScreen()
    {
        loadingScreen.SetActive(false);
    }
}
