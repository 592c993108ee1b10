/*
 * Stores one SFSUser for this object, null until SetUser assigns it, and returned by GetUser.
 */
using UnityEngine;
using Sfs2X.Entities;

public class Player : MonoBehaviour
{
	private SFSUser m_user;

	public Player()
	{
		m_user = null;
	}

	public void SetUser(SFSUser user)
	{
		m_user = user;
	}
	public SFSUser GetUser()
	{
		return m_user;
	}
	void OnActivate(bool isChecked) 
	{
		if(isChecked)
		{
		}
	}
}
