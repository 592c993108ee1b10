/// <summary>
/// Tells whether it is solitary and whether a given RegisterType registers it.
/// </summary>
public interface IRegistar
{
    bool IsSolitary();
    bool IsRegisterBy(RegisterType register);
}
