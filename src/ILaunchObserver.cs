/// <summary>
/// Reports how far a launch has gone, so a LaunchQueue knows when to launch the next one.
/// </summary>
public interface ILaunchObserver
{
	void Reset();
	LaunchState GetState();
}
