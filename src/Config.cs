/*
 * Creates one Config lazily on the first read of instance. It copies values from
 * ConfigAsset.Instance into properties whose setters are private, so they are read only once.
 * configureGamePlay is the only part meant to change afterwards: it starts empty, and callers fill
 * it through the dictionary itself.
 */
using System.Collections.Generic;

/// <summary>
/// Game wide constants, read once from the ConfigAsset settings.
/// </summary>
public class Config
{
    private static Config INSTANCE;

    private Config()
    {
        ConfigAsset settings = ConfigAsset.Instance;
        CONCRETE_GAME_NAME = settings.GetValue<string>("GameName");
        COMMUNITY = settings.GetValue<string>("Community");
        ID_AFFILIATE = settings.GetValue<int>("IdAffiliate");
        BACKEND_ENGINE = settings.GetValue<string>("BackendEngine");
        SERVER_NAME = settings.GetValue<string>("SmartFoxServer");
        SERVER_PORT = settings.GetValue<int>("SmartFoxPort");
        // The last argument is the fallback SFSProtocol given to SecureEnum.Parse, as
        // BackendNotification does for its type.
        SERVER_PROTOCOL = SecureEnum.Parse<SFSProtocol>(typeof(SFSProtocol), settings.GetValue<string>("SmartFoxProtocol"), SFSProtocol.direct);
        MAX_POWERUP_AMOUNT = settings.GetValue<int>("MaxPowerupAmount");
        // Starts as an empty dictionary; the property setter is private, but its entries stay open
        // to anyone who reads instance.
        configureGamePlay = new Dictionary<string, object>();
    }

    public static Config instance
    {
        get
        {
            // The check has no lock: the first caller creates the instance, and the settings are
            // read at that moment.
            if (INSTANCE == null)
                INSTANCE = new Config();
            return INSTANCE;
        }
    }

    public string CONCRETE_GAME_NAME { get; private set; }
    public string COMMUNITY { get; private set; }
    public int ID_AFFILIATE { get; private set; }
    public string BACKEND_ENGINE { get; private set; }
    public string SERVER_NAME { get; private set; }
    public int SERVER_PORT { get; private set; }
    public SFSProtocol SERVER_PROTOCOL { get; private set; }
    public int MAX_POWERUP_AMOUNT { get; private set; }

    /// <summary>
    /// Options of the next game, set by the menus and read by the game play ("competition",
    /// "color"...).
    /// </summary>
    public Dictionary<string, object> configureGamePlay { get; private set; }
}
