using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class UiInterestManagement : InterestManagement
{
    // OnCheckObserver simply returns if newObserver's GameObject is active or not.
    public override bool OnCheckObserver(NetworkIdentity identity, NetworkConnection newObserver) => newObserver.identity.gameObject.activeSelf;

    // OnRebuildObservers adds all authenticated players to observers,
    // but active UI objects on a client-only identity are deactivated instead.
    public override void OnRebuildObservers(NetworkIdentity identity, HashSet<NetworkConnection> newObservers, bool initialize)
    {
        //for every connection (wich is an ID) check if they are still connecting or have an identity associated to them.
        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
        {
            // Skips connections that are still authenticating or have no player object yet.
            if (conn != null && conn.isAuthenticated && conn.identity != null)
            {
                // Active client-only identities on the UI layer are deactivated instead of
                // observed. Any other identity is observed by every connection that passes the
                // check above.
                if(identity.gameObject.activeSelf && identity.isClientOnly && identity.gameObject.layer == LayerMask.NameToLayer("UI"))
                {
                    identity.gameObject.SetActive(false);
                }
                else
                {
                    newObservers.Add(conn);
                }

            }
        }
    }
}
