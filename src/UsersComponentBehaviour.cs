/*
 * Holds one SFS user as the active player, set and read by other components.
 */
using UnityEngine;
using Sfs2X.Entities;

public class UsersComponentBehaviour : MonoBehaviour {

    private SFSUser m_activePlayer;

    public void SetActivePlayer(SFSUser activePlayer)
    {
        m_activePlayer = activePlayer;
    }

    public SFSUser GetActivePlayer()
    {
        return m_activePlayer;
    }
}
