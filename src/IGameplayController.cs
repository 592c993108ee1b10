using UnityEngine;

//Lo que SFSController y ResponsesManager piden a la logica de cada modo de juego (clasico, partida rapida)
public interface IGameplayController
{
	void SetMaxPlayers(int max);
	int GetMaxPlayers();
	void Reconnecting();
	bool GameHasStarted();
	bool IsPlaying();
	bool IsOnlineMode();
	void UpdateQuestion(Question qe);
	int GetMyTurn();
	void SetTurn(int a);
	int GetActualTurn();
	void SetActualTurn(int a);
	void SetNickLabels(CharacterTrivial[] arrayCharactersTrivial);
	int GetNumberSuccessForWin();
	void PassTurnResponse();
	void FinishTurnResponse();
	void StopGame();
	void SetActionMessage(string type, string text, int turn);
	void SpyRecieved();
	void SpyActive();
	void FailQuestion(string cat, int selected);
	void SuceedQuestion(string cat, int selected);
	string GetLevel();
	Color GetGoldColor();
	void StartTimeStatue();
	void UsedPowerUp(string type);
}
