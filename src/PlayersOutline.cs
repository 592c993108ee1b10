/*
 * OnClick sets relative offsets on three UI anchors: players x 0, chat x 0.8, rooms y -0.85.
 */
using UnityEngine;

public class PlayersOutline : MonoBehaviour
{
	public UIAnchor chatAnchor;
	public UIAnchor playersAnchor;
	public UIAnchor roomsAnchor;

    public PlayersOutline()
	{

	}

	void OnClick()
	{
		playersAnchor.relativeOffset.x = 0;
		chatAnchor.relativeOffset.x = 0.8f;
		roomsAnchor.relativeOffset.y = -0.85f;
	}

}
