/// <summary>
/// Holds one player's turn, level, nick, avatar and flag, set once by the constructor and read-only
/// from outside.
/// </summary>
public class CharacterTrivial {

    public int turn {get; private set;}
	public string level {get; private set;}
	public string nick {get; private set;}
	public string avatar {get; private set;}
	public string flag {get; private set;}
	
	public CharacterTrivial(int _turn, string _level, string _nick, string _avatar, string _flag) {
		turn = _turn;
		level = _level;
		nick = _nick;
		avatar = _avatar;
		flag = _flag;
	}
}
