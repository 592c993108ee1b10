/// <summary>
/// Interaction kinds; BackendInteraction uses friendship when the type text does not parse.
/// </summary>
public enum BackendInteractionType
{
    friendship,
    recommendation_email,
    recommendation_fb,
    teamrequest,
    teaminvitation
}
