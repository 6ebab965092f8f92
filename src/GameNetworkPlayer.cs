/*
 * An empty Mirror network behaviour with no members of its own.
 */
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

public class GameNetworkPlayer : NetworkBehaviour
{

}
