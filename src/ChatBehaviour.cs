using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     This class abstracts the common methods and attributes between
///     any kind of Chat view. It will allow different chat views for
///     different games.
/// </summary>
/// <remarks>
///     This class holds the specific behaviour related to
///     different games that acnncounter the Chat. It delegates on this
///     class the resposibility for carring out those specific behaviours
///     in a generic way.
/// </remarks>
public abstract class ChatBehaviour : MonoBehaviour
{
    /// <summary>
    /// it used to call more infor panel throw the chat interface
    /// </summary>
    public MoreInfoBehaviour moreInfoBehaviour;

    /// <summary>
    /// Running counter used both for naming entries and for the Count property.
    /// </summary>
    private int count;
    /// <summary>
    /// The draggable panel for this Chat view.
    /// </summary>
    protected UIDraggablePanel chatPanel;

    /// <summary>
    /// The UIInput that will contain what the user input.
    /// </summary>
    protected UIInput input;

    /// <summary>
    /// The users list component of this Chat view.
    /// </summary>
    protected UsersListBehaviour usersList;

    /// <summary>
    /// The UITable whose children will be the chat entries.
    /// </summary>
    protected GameObject chatTable;

    /// <summary>
    /// The users' ids to which our user has blocked.
    /// </summary>
    protected List<int> silencedUsers;

    /// <summary>
    /// Register the SFS event listeners.
    /// </summary>
    protected abstract void RegisterEventListeners();

    /// <summary>
    /// Retrieve needed references to go objects.
    /// </summary>
    protected abstract void GetSceneReferences();

    /// <summary>
    /// Specific behaviours for each type of game that uses Chat.
    /// This is an abstract method that must be implemented by any
    /// kind of sub class.
    /// </summary>
    protected abstract void Send();

    /// <summary>
    /// Release the registered event listeners.
    /// </summary>
    protected abstract void ReleaseEventListeners();

    /// <summary>
    /// The setter ignores the assigned value and always increments by one, so "Count = 0" raises
    /// the count instead of resetting it.
    /// </summary>
    public int Count
    {
        get
        {
            return count;
        }
        set
        {
            count++;
        }
    }

    /// <summary>
    ///     Add a new Chat entry to the Chat view.
    /// </summary>
    /// <remarks>
    ///     It instantiates a new Game object to be used to draw the
    ///     message as specified by the user and / or her partners.
    ///     This Game object will be a child of the Chat panel's
    ///     UITable.
    /// </remarks>
    /// <param name="userId">Identifier of user that writes</param>
    /// <param name="name">Who is talking</param>
    /// <param name="level">aka, experience</param>
    /// <param name="message">What she is saying</param>
    /// <param name="isMe">
    ///     Flag that indicates who is talking, in order to
    ///     apply different styles to the message container.
    /// </param>
    public void AddMessage(int userId, string name, int level, string message, bool isMe = false, string avatar = null, string country = null, GameObject chat = null)
    {
        GameObject chatEntry;

        if (isMe)
        {
            chatEntry = ChatEntryMineBehaviour.InstantiateNew(message, chat);
        }
        else
        {
            chatEntry = ChatEntryTheirsBehaviour.InstantiateNew(userId, name, level, message, avatar, country, chat);
        }

        // Zero-padding to five digits keeps names sorted in insertion order, e.g. count 42 gives
        // "00042_ChatItem"; past 99999 the width grows and ordering by name breaks.
        chatEntry.name = count.ToString().PadLeft(5, '0') + "_ChatItem";

        // Parent must be set before resetting local position, rotation and scale, otherwise the
        // values apply in world space.
        chatEntry.transform.parent = chatTable.transform;
        chatEntry.transform.localPosition = Vector3.zero;
        chatEntry.transform.localRotation = Quaternion.identity;
        chatEntry.transform.localScale = Vector3.one;
        // Incremented after naming so the first entry after Start is "00000_ChatItem".
        count++;

        //  if this gameObject is active then chatTable is too
        if (gameObject.activeSelf)
        {
            // Coroutines cannot start on an inactive object; when inactive, OnEnable repositions
            // instead.
            StartCoroutine(RepositionAtEndOfFrame());
        }
    }

    /// <summary>
    /// Mark a user as silenced.
    /// </summary>
    /// <param name="userId">User identifier.</param>
    /// <remarks>This does not need any kind of refresh for the UI.</remarks>
    public void SilenceUser(int userId)
    {
        // Prevents duplicate ids so one removal would fully unsilence a user.
        if (!silencedUsers.Contains(userId))
        {
            silencedUsers.Add(userId);
        }
    }

    /// <summary>
    /// Removes silensing for all users
    /// </summary>
    public void CleanSilencedUsers()
    {
        silencedUsers.Clear();
    }

    protected void OnEnable()
    {
        if (chatTable != null)
        {
            // Catches up on entries added while the view was hidden and no reposition coroutine
            // could run.
            chatTable.GetComponent<UITablePositioned>().Reposition();
        }
    }

    /// <summary>
    ///     Register SFS Client's event listeners to known how to respond
    ///     to the data sent by the server. It also initializes some private
    ///     variables.
    /// </summary>
    protected void Start()
    {
        // Listeners are registered before references and the silenced list are created, so an
        // event arriving this early would find them still null.
        RegisterEventListeners();
        GetSceneReferences();
        // Resets the counter, discarding any increments made through the Count setter before
        // Start.
        count = 0;
        silencedUsers = new List<int>();
    }

    /// <summary>
    /// Destroys all the GameObjects that contains chat items
    /// </summary>
    protected void CleanChatItems(Action onDone = null)
    {
        // Destroy is deferred to the end of the frame, so onDone runs while the children still
        // exist under chatTable.
        foreach (Transform child in chatTable.transform)
        {
            Destroy(child.gameObject);
        }
        if (onDone != null)
            onDone();
    }

    private void OnDestroy()
    {
        // Mirrors RegisterEventListeners in Start so handlers do not outlive this view.
        ReleaseEventListeners();
    }

    /// <summary>
    ///     Repositioning of the Chat table must be done at the end of
    ///     frame. The positioning recalc is done after an entry is added,
    ///     but the GO might not have scaled up to its full height when the
    ///     positioning is done. That's why we wait one frame, and the entry
    ///     is fully drawed before doing the repositioning.
    /// </summary>
    /// <returns>Coroutine to do this slightly later</returns>
    protected IEnumerator RepositionAtEndOfFrame()
    {
        // END_OF_FRAME pauses the co-routine, so it cannot be used on machines that don't
        // support it. Instead, we will wait a short period of time to make sure
        // everything is working fine.
        yield return new WaitForSeconds(0.1f);
        // Runs only if the object stays active for the 0.1 s wait; disabling stops the coroutine.
        chatTable.GetComponent<UITablePositioned>().Reposition();
    }
}
