using UnityEngine;

/// <summary>
/// Quick round: every player answers its own stream of questions at the room's level, all at the
/// same time and with no turns, dice, statues, spy or rainbow. Each answer is counted by
/// ResponsesManager and reported with game_status; the time spent on right answers is summed as
/// the tie-break. When the round time runs out the round is finished on the server, whose endRound
/// brings the results.
/// </summary>
public class TrivialQuickRoundController : MonoBehaviour, IGameplayController {

    public status state = status.menu;

    // Milliseconds the coloured answer stays on screen before the next question.
    public int timeShowedSelection = 500;

    public GameObject sfsController;
    public GameObject gameEndScreen;

    public UnityEngine.Color goldQuestion;

    // Seconds spent on the questions answered right this round; sent as time_response.
    public float timeUsedForSuceeds = 0.0f;

    private float timeUsed = 0.0f;
    private float timeQuestion = 0.0f;

    private float totalTimeDuration = 60.0f;

    private int myTurn = 0;
    private int actualTurn = 0;
    private int maxPlayers = 0;

    private void Awake () {
        // Both gameplay controllers live on MenuPlayingScreen; this one only sets up in its mode.
        if (this.sfsController.GetComponent<SFSController>().gameplayMode == "TrivialQuickRoundOnline")
        {
            BackendGameObjectInfo turn_time_quick_TriviaFun = GameInfo.instance.GameObjects["turn_time_quick_TriviaFun"];
            if (turn_time_quick_TriviaFun != null)
            {
                string configTime = turn_time_quick_TriviaFun["config"] as string;
                // Length of the quick round from backend config; the current value is the
                // fallback when it does not convert.
                this.totalTimeDuration = (float)SecurestringConverter.toDouble(configTime, totalTimeDuration);
            }
        }
    }

    private void Update () {
        if (this.sfsController.GetComponent<SFSController>().IsConnected() && this.state == status.answering)
        {
            this.timeUsed += Time.deltaTime;
            this.timeQuestion += Time.deltaTime;
            if (this.timeUsed >= this.totalTimeDuration)
            {
                this.FinishRound();
            }
        }
    }

    public RandomQuestion GetRandomQuestions(){
        return this.gameObject.GetComponent<RandomQuestion>();
    }

    /// <summary>
    /// Called when the server sends the participants. The round clock starts and the first
    /// question is drawn.
    /// </summary>
    public void StartGame(){
        this.gameObject.GetComponent<ResponsesManager>().UpdateAmountPowerUps();
        this.gameObject.GetComponent<ResponsesManager>().isPlaying = true;
        UTaskQueue notificationsQueue = PerpetuousObjectBehaviour.Instance.GetComponent<UTaskQueue>("NotificationsQueue");
        if (notificationsQueue != null)
        {
            // Notifications are queued off while playing; FinalRound turns them on again.
            notificationsQueue.taskQueue.On = false;
        }
        this.timeUsed = 0.0f;
        this.timeUsedForSuceeds = 0.0f;
        this.state = status.answering;
        this.sfsController.GetComponent<SFSController>().SendGameStatus();
        this.NewQuestion();
    }

    /// <summary>
    /// Draws the next question of the room's level from the local questions.
    /// </summary>
    private void NewQuestion(){
        if (this.state == status.answering)
        {
            this.UpdateQuestion(this.GetRandomQuestions().NewQuestion());
        }
    }

    public void UpdateQuestion(Question qe){
        this.gameObject.GetComponent<ResponsesManager>().SetActualQuestion(qe);
        this.gameObject.GetComponent<ResponsesManager>().UpdateText();
        this.gameObject.GetComponent<ResponsesManager>().ChangeQuestion();
        this.timeQuestion = 0.0f;
    }

    public void SuceedQuestion(string cat, int selected){
        this.timeUsedForSuceeds += this.timeQuestion;
        this.gameObject.GetComponent<ResponsesManager>().IncBonusA();
        this.sfsController.GetComponent<SFSController>().SendGameStatus();
        Invoke("NewQuestion", this.timeShowedSelection / 1000.0f);
    }

    public void FailQuestion(string cat, int selected){
        this.sfsController.GetComponent<SFSController>().SendGameStatus();
        Invoke("NewQuestion", this.timeShowedSelection / 1000.0f);
    }

    /// <summary>
    /// Final status is sent before the round-finish call. Setting state to end stops the clock,
    /// so this runs once per round.
    /// </summary>
    private void FinishRound(){
        WaitingPopUpBehaviour.instance.Show();
        this.state = status.end;
        this.gameObject.GetComponent<ResponsesManager>().SetUserEnabled(false);
        this.sfsController.GetComponent<SFSController>().SendGameStatus();
        this.sfsController.GetComponent<SFSController>().FinishQuickRound();
    }

    /// <summary>
    /// The server's endRound (results already saved by SFSController): XP by place, the end
    /// screen with its rewards, and the results table.
    /// </summary>
    public void StopGame(){
        WaitingPopUpBehaviour.instance.Hide(false);
        this.state = status.end;
        this.gameObject.GetComponent<ResponsesManager>().SetUserEnabled(false);

        this.gameEndScreen.SetActive(true);
        MenuControllerBehaviour.instance.GoToMenu("MenuEndGameQuick");
        this.gameObject.GetComponent<ResponsesManager>().EndQuick();
        this.gameEndScreen.GetComponent<FinalRound>().Activate(-1, string.Empty);
        this.sfsController.GetComponent<SFSController>().ProcessDataUserQuick();
    }

    public void ResetCounters(){
        this.gameObject.GetComponent<ResponsesManager>().ResetCounters();
        this.timeUsed = 0.0f;
        this.timeQuestion = 0.0f;
        this.timeUsedForSuceeds = 0.0f;
        this.actualTurn = 0;
        this.state = status.menu;
        this.gameObject.GetComponent<ResponsesManager>().SetUserEnabled(false);
    }

    public void Reconnecting(){
        this.state = status.reconecting;
    }

    #region IGameplayController implementation

    public bool IsPlaying(){
        return this.state == status.answering;
    }

    public bool GameHasStarted(){
        return this.state == status.answering;
    }

    public bool IsOnlineMode(){
        return true;
    }

    public void SetTurn(int a){
        this.myTurn = a;
    }

    public int GetMyTurn(){
        return this.myTurn;
    }

    public int GetActualTurn(){
        return this.actualTurn;
    }

    public void SetActualTurn(int a){
        this.actualTurn = a;
    }

    public int GetMaxPlayers(){
        return this.maxPlayers;
    }

    public void SetMaxPlayers(int max){
        this.maxPlayers = max;
    }

    // There are no player panels in the quick round; the place is shown by SFSController.
    public void SetNickLabels(CharacterTrivial[] arrayCharactersTrivial){
    }

    // No statues in the quick round, so no question is ever a statue question.
    public int GetNumberSuccessForWin(){
        return 0;
    }

    // No turns in the quick round.
    public void PassTurnResponse(){
    }

    public void FinishTurnResponse(){
    }

    public void SetActionMessage(string type, string text, int turn){
    }

    // Spy is off in the quick round (its button is shown dimmed).
    public void SpyRecieved(){
    }

    public void SpyActive(){
        this.gameObject.GetComponent<ResponsesManager>().NoPowerUp();
    }

    public string GetLevel(){
        return this.GetRandomQuestions().GetLevel();
    }

    public UnityEngine.Color GetGoldColor(){
        return this.goldQuestion;
    }

    public void StartTimeStatue(){
    }

    /// <summary>
    /// Clue and double clue report one use to the backend and refresh the local count from the
    /// returned total.
    /// </summary>
    public void UsedPowerUp(string type){
        string button = null;
        switch(type){
            case("clue"):
                button = "clueButton";
                break;
            case("doubleclue"):
                button = "doubleClueButton";
                break;
        }
        if (button == null)
        {
            return;
        }
        int itemId = GameObject.Find(button).GetComponent<PowerUpElementInfo>().GetPowerUpID();
        BackendMethods3.NotifyObjectUse3(itemId, ConsecutionMotiveNegativeV3.use,
            Account.instance.useridInt, Config.instance.CONCRETE_GAME_NAME, Config.instance.CONCRETE_GAME_NAME, 1,
            (result, response) =>
            {
                if (response.Result && response.Response.ContainsKey("total"))
                {
                    Account.instance.SetUserObjectAmount(itemId, (int)response.Response["total"]);
                    this.gameObject.GetComponent<ResponsesManager>().UpdateAmountPowerUps();
                }
            });
    }

    #endregion

    public enum status
    {
        reconecting = 0,
        menu = 1,
        answering = 2,
        end = 3
    }
}
