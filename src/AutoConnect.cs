/*
 * Connects two UI buttons to the active Mirror NetworkManager: one starts a host, which is a
 * server with a local client, and the other starts a client only.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;


public class AutoConnect : MonoBehaviour
{
    public Button hostButton;
    public Button joinLocalButton;

    void Start()
    {
        // Both button fields must be assigned before Start runs, or adding the listeners throws.
        hostButton.onClick.AddListener(HostGame);
        joinLocalButton.onClick.AddListener(JoinLocal);
    }
    void HostGame()
    {
        NetworkManager.singleton.StartHost();
    }
    public void JoinLocal()
    {
        NetworkManager.singleton.StartClient();
    }

}
