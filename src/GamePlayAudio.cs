/*
 * Holds audio clips, editable in the Unity inspector, for turn changes, answers, slot spins,
 * power-up clicks and score panels; plays none itself.
 */
using UnityEngine;

public class GamePlayAudio : MonoBehaviour {

    public AudioClip clipChangeTurn;
    public AudioClip clipChangeQuestion;
    public AudioClip clipWrongResponse;
    public AudioClip clipRightResponse;
    public AudioClip clipRunningSlot;
    public AudioClip clipClickPowerUpEnabled;
    public AudioClip clipClickPowerUpDisabled;
    public AudioClip clipScoreOpen;
    public AudioClip clipScoreClose;
}
