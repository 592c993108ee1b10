/// <summary>
/// A component that can be looked up by id (PerpetuousObjectBehaviour.GetComponent&lt;T&gt;(id)).
/// </summary>
public interface Identificable
{
	string GetId();
}
