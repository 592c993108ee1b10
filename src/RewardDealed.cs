/*
 * Describes one granted reward: its kind, id and ProgId are fixed at construction, while Amount
 * and Total stay writable fields.
 */
using System;

public class RewardDealed
{
	public enum RewardType
	{
		experience,
		credits,
		userObject
	}
	
	public RewardType Type{get;private set;}
	public int Id{get;private set;}
	public string ProgId{get;private set;}
	public int Amount = 0;
	public int Total = 0;
	public RewardDealed(RewardType type, int id, string progId, int amount = 0, int total = 0)
	{
		Type = type;
		Id = id;
		ProgId = progId;
		Amount = amount;
		Total = total;
	}
}
