public enum BackendNotificationType
{
    friendship,
    teamrequest,
    teaminvitation,
    teamjoin,
    message,
    entity_object
}
