/// <summary>
/// The two states a friendship update can name: accepted or rejected.
/// </summary>
public enum FriendshipoUpdateState
{
    accepted,
    rejected
}
