/// <summary>
/// Reset: ready to launch; OnGoing: launched, not shown yet; Show: shown; Finished: done.
/// </summary>
public enum LaunchState
{
	Reset,
	OnGoing,
	Show,
	Finished
}
