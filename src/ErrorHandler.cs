/*
 * Forwards Unity log messages of type Error to onError and of type Exception to onException with
 * the stack trace; other types are dropped. Only the first instance to wake registers the log
 * callback; later ones do nothing and stay alive.
 */
using System;
using UnityEngine;

public class ErrorHandler : MonoBehaviour
{

    public delegate void OnError(string message);
    public delegate void OnException(string message, string stackTrace);

    public OnException onException;
    public OnError onError;

    private static ErrorHandler instance;
    public static ErrorHandler Instance
    {
        get { return instance; }
        // Empty setter, so assignments to Instance are ignored; it stays null until an
        // ErrorHandler wakes.
        private set { }
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            Application.RegisterLogCallback(instance.HandleLog);
        }
    }

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        switch (type)
        {
            case LogType.Error:
                if (onError != null)
                {
                    onError(logString);
                }
                break;

            case LogType.Exception:
                if (onException != null)
                {
                    onException(logString, stackTrace);
                }
                break;

            default:
                break;
        }
    }
}
