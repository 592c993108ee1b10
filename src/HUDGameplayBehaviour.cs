/*
 * Handles the in-game back button by asking the player to confirm that they want to quit. Only the
 * popup's Cancel action leaves: it exits the online game through SFSController, drops the escape
 * handler and goes back one menu; any other action keeps the player in the game.
 */
using CyteTec.Localization;
using UnityEngine;

public class HUDGameplayBehaviour : MonoBehaviour
{
    private void Start()
    {
    }

    private void Update()
    {
    }

    public void GoBack()
    {
        MessagePopupBehaviour.instance.Show
        (
            "crying",
            Localization.Localize("quit_game"),
            action => 
            {
                // Any action other than Cancel closes the popup and leaves the game running.
                if (action != MessagePopupActions.Cancel)
                {
                    return;
                }
                GameObject.Find("SFSTrivialManager").GetComponent<SFSController>().ExitGamePlay();
                MenuControllerBehaviour.instance.UnregisterEscapeAction();
                MenuControllerBehaviour.instance.GoBack();
            },
            Localization.Localize("Jugar"),
            Localization.Localize("Salir")
        );
    }
}
