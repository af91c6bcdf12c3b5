/*
 * Saved game state that can be serialized to and from a Hashtable under short keys; tiles are kept
 * as raw Hashtables.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class StoredGameData : JsonInterface
{
	public System.Int32								score									= 0;
	public System.Int32								movesMade								= 0;
	public System.Single							timeLeft								= 0;
	public System.Int32								linesBurned								= 0;
	public System.Boolean							bestScoreReached						= false;
	public List<System.Collections.Hashtable> tiles;

	/// <summary>
	/// Absent keys leave the field at its current value, so partial data loads without error.
	/// </summary>
	public override void FromJson(System.Collections.Hashtable json)
	{
		if (json.Contains("s"))
		{
			score = json.GetInt32("s");
		}
		if (json.Contains("mm"))
		{
			movesMade = json.GetInt32("mm");
		}
		if (json.Contains("tl"))
		{
			timeLeft = json.GetFloat("tl");
		}
		if (json.Contains("lb"))
		{
			linesBurned = json.GetInt32("lb");
		}
		if (json.Contains("bsr"))
		{
			bestScoreReached = json.GetBoolean("bsr");
		}
		if (json.Contains("t"))
		{
			// The stored list must be an ArrayList whose entries are Hashtables.
			tiles = ((System.Collections.ArrayList)json["t"]).asList<System.Collections.Hashtable>();
		}
	}

	/// <summary>
	/// All six keys are always written, including tiles when it is null.
	/// </summary>
	public override void ToJsonObject(System.Collections.Hashtable json)
	{
		json["s"] = score;
		json["mm"] = movesMade;
		json["tl"] = timeLeft;
		json["lb"] = linesBurned;
		json["bsr"] = bestScoreReached;
		json["t"] = tiles;
	}
}
