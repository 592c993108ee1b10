// Stand-in for the SmartFox 2X client library (Sfs2X.Entities.Variables): user and room variables as name/value pairs.
namespace Sfs2X.Entities.Variables
{
	public interface UserVariable
	{
		string Name { get; }
		bool IsNull();
		int GetIntValue();
		string GetStringValue();
	}

	public interface RoomVariable : UserVariable
	{
	}

	public class SFSUserVariable : UserVariable
	{
		protected string name;
		protected object val;

		public SFSUserVariable(string name, object val)
		{
			this.name = name;
			this.val = val;
		}

		public string Name
		{
			get { return name; }
		}

		public bool IsNull()
		{
			return val == null;
		}

		public int GetIntValue()
		{
			return (int)val;
		}

		public string GetStringValue()
		{
			return (string)val;
		}
	}

	public class SFSRoomVariable : SFSUserVariable, RoomVariable
	{
		public SFSRoomVariable(string name, object val) : base(name, val)
		{
		}
	}
}
