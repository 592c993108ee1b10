/*
 * Pairs a hide callback with a parameter dictionary so MessagePopupBehaviour can call it with the
 * pressed button; a null action makes DoWork do nothing, and null parameters become an empty
 * dictionary.
 */
using System;
using System.Collections.Generic;
using CyteTec.Concurrent;

public class MessagePopupTask
{
    public MessagePopupTask(Action<MessagePopupActions, Dictionary<string, object>> action = null, Dictionary<string, object> parameters = null)
    {
        Action = action;
        this.Parameters = parameters != null ? parameters : new Dictionary<string, object>();
    }

    public Action<MessagePopupActions, Dictionary<string, object>> Action{ get; private set; }
    public Dictionary<string, object> Parameters{ get; private set; }

    public void DoWork(MessagePopupActions popupAction)
    {
        if (Action != null)
        {
            Action(popupAction, Parameters);
        }
    }
}
