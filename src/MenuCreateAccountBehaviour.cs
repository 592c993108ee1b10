using UnityEngine;

/// <summary>
/// The create-account menu. POSTPRO_CREATE_ANONYMOUS names the backend's post-process for a guest
/// account.
/// </summary>
public class MenuCreateAccountBehaviour : MonoBehaviour {

	public const string POSTPRO_CREATE_ANONYMOUS = "create_anonymous";
}
