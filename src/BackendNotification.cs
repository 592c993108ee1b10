using System;
using System.Collections;

/// <summary>
/// A notification for the user: its id, its type and its configuration as JSON text.
/// </summary>
public class BackendNotification
{
    public BackendNotification(IDictionary data)
    {
        Id = SecurestringConverter.toLong(Convert.ToString(data["id"]), 0);
        Type = SecureEnum.Parse<BackendNotificationType>(typeof(BackendNotificationType), Convert.ToString(data["type"]), BackendNotificationType.message);
        object config = data.Contains("config") ? data["config"] : null;
        if (config == null)
            Config = "{}";
        else if (config is string)
            Config = (string)config;
        else
            Config = MiniJSON.JsonEncode(config);
    }

    public long Id { get; private set; }

    public BackendNotificationType Type { get; private set; }

    public string Config { get; private set; }
}
