/*
 * Holds one popup's settings, filled from a string-keyed dictionary and read back by
 * MessagePopupBehaviour.Show through the properties. Keys missing from the dictionary keep the
 * field defaults: id "default", empty text, no buttons, icon or stacktrace, quit enabled and
 * rotation off. Also provides a helper that shrinks a transform to fit a box.
 */
using System;
using System.Collections.Generic;

public class MessagePopupConfig
{
    public static string DEFAULT_DOLL = "default";
    public static string CRYING_DOLL = "crying";
    public static string WORKER_DOLL = "worker";

    private string id = "default";
    private string text = String.Empty;
    private string accept;
    private string cancel;
    private string unlokedicon;
    private string stacktrace;
    private bool enableQuit = true;
    private bool rotate = false;

    private int widthDoll = 225;
    private int heightDoll = 352;

    private int widthIcon = 150;
    private int heightIcon = 150;
    private bool isDoll = false;
    private bool isIcon = false;


    /// <summary>
    /// Strings are read with as, so a value of another type becomes null. enableQuit and rotateIcon
    /// are unboxed and throw unless the value is a bool. A key present with a null value still
    /// overrides the default; e.g. "id" mapped to null leaves Id null instead of "default".
    /// </summary>
    public MessagePopupConfig(Dictionary<string, object> configObjects = null)
    {
        if (configObjects == null)
        {
            configObjects = new Dictionary<string, object>();
        }

        if (configObjects.ContainsKey("id")) id = configObjects["id"] as string;
        if (configObjects.ContainsKey("text")) text = configObjects["text"] as string;
        if (configObjects.ContainsKey("accept")) accept = configObjects["accept"] as string;
        if (configObjects.ContainsKey("cancel")) cancel = configObjects["cancel"] as string;
        if (configObjects.ContainsKey("unlokedicon")) unlokedicon = configObjects["unlokedicon"] as string;
        if (configObjects.ContainsKey("stacktrace")) stacktrace = configObjects["stacktrace"] as string;
        if (configObjects.ContainsKey("enableQuit")) enableQuit = (bool)configObjects["enableQuit"];
        // The dictionary key for Rotate is "rotateIcon".
        if (configObjects.ContainsKey("rotateIcon")) rotate = (bool)configObjects["rotateIcon"];
        // Only "urlIcon" and "dollIcon" set the URLs, and a non-null value makes Show load that
        // icon or doll from the web.
        IconUrl = configObjects.ContainsKey("urlIcon") ? configObjects["urlIcon"] as string : null;
        DollUrl = configObjects.ContainsKey("dollIcon") ? configObjects["dollIcon"] as string : null;
    }

    public string Id
    {
        get
        {
            return id;
        }

        set
        {
            id = value;
        }
    }

    public string Text
    {
        get
        {
            return text;
        }

        set
        {
            text = value;
        }
    }

    public string Accept
    {
        get
        {
            return accept;
        }

        set
        {
            accept = value;
        }
    }

    public string Cancel
    {
        get
        {
            return cancel;
        }

        set
        {
            cancel = value;
        }
    }

    public string Unlokedicon
    {
        get
        {
            return unlokedicon;
        }

        set
        {
            unlokedicon = value;
        }
    }

    public string Stacktrace
    {
        get
        {
            return stacktrace;
        }

        set
        {
            stacktrace = value;
        }
    }

    public bool EnableQuit
    {
        get
        {
            return enableQuit;
        }

        set
        {
            enableQuit = value;
        }
    }

    public bool Rotate
    {
        get
        {
            return rotate;
        }

        set
        {
            rotate = value;
        }
    }

    public String IconUrl{ get; private set; }

    public bool IconIsUrl
    {
        get
        {return IconUrl != null;}
    }

    public string DollUrl{ get; private set; }

    public bool DollIsUrl
    {
        get { return DollUrl != null; }
    }





    /// <summary>
    /// Scales down uniformly until both axes fit width by height and never scales up: a localScale
    /// of 200 by 50 in a 100 by 100 box gives factors 0.5 and 1, the smaller factor 0.5 is used,
    /// and the result is 100 by 25. Assigning a Vector2 sets the z scale to 0.
    /// </summary>
    public static void scaleTexture(UnityEngine.Transform transform, int width, int height)
    {
        float scaleX = transform.localScale.x > width ? width / transform.localScale.x : 1f;
        float scaleY = transform.localScale.y > height ? height / transform.localScale.y : 1f;
        float scalefactor = Math.Min(scaleX, scaleY);
        transform.localScale = new UnityEngine.Vector2(transform.localScale.x * scalefactor, transform.localScale.y * scalefactor);
    }

}
