/*
 * MonoBehaviour component with no fields or logic of its own.
 */
using UnityEngine;

public class PlayersGrid : MonoBehaviour
{

	public PlayersGrid()
	{
	}

}
