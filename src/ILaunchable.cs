using System.Collections.Generic;

/// <summary>
/// Something that can be launched with positional parameters (a popup).
/// </summary>
public interface ILaunchable
{
	void Launch(IEnumerable<object> parameters);
}
