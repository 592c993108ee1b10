/// <summary>
/// Backend property and progression ids. The values must match the server's names exactly.
/// </summary>
public class GameInfoConsts
{
    // TVFUN suffix 
    public const string SUFIX = "_TriviaFun";
    public const int UNKNOWN_ID = -1;
    public const int RANKING_UNRANKED = -1;

    public const string PROPERTY_SERVER_URL = "SmartFoxServerURL";
    public const string PROPERTY_SERVER_PORT = "SmartFoxServerPort";
    public const string PROPERTY_SERVER_PROTOCOL = "SmartFoxServerProtocol";

    /// <summary>
    /// Progression id for the player's credit balance.
    /// </summary>
    public const string PROGID_CREDITS = "credits"; // Progression id for credits
    public const string PROGID_VIP_USER = "vip_user"; // VIP percentage

    public const string PROGID_FRIEND_LIMITS = "limited_friends"; // Progression id for the amount of friends a user can add per minute


    public const string PROGID_COLLECTION3 = "collection3_TriviaFun"; // Progression id of the 3rd collection
	
	public const string KEY_LISTENER_LEVEL = "key_listener_level";
	
    public const string PROGID_LAST_LEVEL = "lastlevel_TriviaFun"; // Progression id for the last attained level
    public const string PROGID_ACHIEVEMENTS_COUNT = "achievement_count_TriviaFun"; // Progression id of the achievement count

    // User progression ids
    public const string USER_PROFILE_AVATAR = "avatar";
    public const string USER_PROFILE_USERNAME = "userName";

    // Info achievement to be customized on every game
    public const string PROGID_ACHIEVEMENT_MAYOR = "achievement_alcalde_nombre_TriviaFun"; // Progression id of the major achievement

    // Types of objects retrieved from backend, this kind of objects are always progressions and they are the same for all the platforms, this will prove to be a forward to the server when naming tipes of games are created
    public const string TYPE_OBJECT_AVATARCOMPLEMENT = "avatarcomplement";
    public const string TYPE_OBJECT_ACHIEVEMENT = "achievement";
    public const string TYPE_OBJECT_LEVEL = "level";
    public const string TYPE_OBJECT_COLLECTION = "collection";
    public const string TYPE_OBJECT_SKIN = "skin";
    public const string TYPE_OBJECT_STICKER = "sticker";
    public const string TYPE_OBJECT_FLAG = "flag";
    public const string TYPE_OBJECT_CREDITS = "credits";
    public const string TYPE_OBJECT_BOTHPHRASES = "botphrases";


    public const string TYPE_OBJECT_POWERUP = "powerup";
    public const string TYPE_OBJECT_SLOT = "slot";
    public const string TYPE_OBJECT_PACK = "pack";

    public const string TYPE_OBJECT_ASSETBUNDLE = "assetbundle";

    // CONSTS TVFUN


    // Progression id of the number of tickets
    public const string PROGID_TICKETS = "trivial_tickets_TriviaFun";

    // Progression id of the total classic time
    public const string PROGID_CLASSIC_TIME = "trivial_classic_time_TriviaFun";

    // Progression id of the rights to win
    public const string PROGID_RIGHTS_WIN = "rights_to_win_TriviaFun";

    //Progression id of the Time between turn CLASSIC
    public const string PROGID_TIME_TURN_CLASSIC = "turn_time_TriviaFun";

    //Progression id of the Time between turn QUICK
    public const string PROGID_TIME_TURN_QUICK = "turn_time_quick_TriviaFun";


    //Progression id of the Special Skin
    public const string PROGID_SPECIAL_SKIN = "Skin7_TriviaFun";

    //Progression id of the Experience Points
    public const string PROGID_EXPERIENCE = "experience_TriviaFun";

    // Progression id of the max time that the opponent bot waits the selection of the avatar

    public const string PROGID_BOT_TIME_SLOT = "bot_max_time_slot_TriviaFun";

    // Progression id of Bot min time to answering

    public const string PROGID_BOT_MIN_TIME_ANS = "bot_min_time_answering_TriviaFun";

    public const string PROGID_BOT_MAX_TIME_ANS = "bot_max_time_answering_TriviaFun";

    // Progression id of Bot IA DESV

    public const string PROGID_BOT_MIN_DESV = "ia_desv_min_TriviaFun";

    public const string PROGID_BOT_MAX_DESV = "ia_desv_max_TriviaFun";

    // Progression id of Bot IA LEVELS

    public const string PROGID_BOT_IA_MIN = "iamin_TriviaFun";

    public const string PROGID_BOT_IA_MAX = "iamax_TriviaFun";


    //Progression id of PowerUp Types

    public const string PROGID_POWERUP_01 = "PUp-01_TriviaFun";

    public const string PROGID_POWERUP_02 = "PUp-02_TriviaFun";

    public const string PROGID_POWERUP_03 = "PUp-03_TriviaFun";

    public const string PROGID_POWERUP_04 = "PUp-04_TriviaFun";

    public const string PROGID_POWERUP_USE = "powerupuse_TriviaFun";

   	/// <summary>
   	/// Ids of the power-up packs; the number in each name matches its pack size label.
   	/// </summary>
   	public const string PROGID_PACK_POWERUP_3 = "Pack3_TriviaFun";
    public const string PROGID_PACK_POWERUP_6 = "Pack6_TriviaFun";
    public const string PROGID_PACK_POWERUP_10 = "Pack10_TriviaFun";
    public const string PROGID_PACK_POWERUP_20 = "Pack20_TriviaFun";
    public const string PROGID_PACK_POWERUP_50 = "Pack50_TriviaFun";


    //  Progression id of questions of different levels

    public const string PROGID_LEVEL_EASY = "questionlevel_easy_TriviaFun";
    public const string PROGID_LEVEL_MEDIUM = "questionlevel_medium_TriviaFun";
    public const string PROGID_LEVEL_HARD = "questionlevel_hard_TriviaFun";

    

    // Progression id of the bingo points
    public const string PROGID_POINTS = "experience_TriviaFun";

    // Progression id of the bingo friends added
    public const string PROGID_FRIENDS = "friends";

    // Progression id of the team level required object
    public const string PROGID_LEVEL_TEAM = "level_required_team";

    // Progression id of the team price object
    public const string PROGID_PRICE_TEAM = "team_creation_price";

    // Progression id of the number of unfinished payment gateway transactions
    public const string PROGID_UNFISH_TRANS = "unfinished_gw_transactions";
}
