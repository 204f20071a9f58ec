/*
 * Fills text in three passes: {name} becomes the player's variable as text, %a|b% picks a or b by
 * the actor's gender, and &a|b& picks by the player's gender. Each pass works on the output of the
 * one before, and the three regexes are built once on first use.
 */
using System.Text.RegularExpressions;

public static class TextEvaluation
{
	static private Regex variableRegex;
	static public Regex VariableRegex
	{
		get
		{
			if (variableRegex == null)
				variableRegex = new Regex(@"{(\w*?)}");
			return variableRegex;
		}
	}

	static private Regex actorGenderRegex;
	static public Regex ActorGenderRegex
	{
		get
		{
			if (actorGenderRegex == null)
				actorGenderRegex = new Regex(@"\%(.*?)\|(.*?)\%"); // %male|female%
			return actorGenderRegex;
		}
	}
	
	static private Regex playerGenderRegex;
	static public Regex PlayerGenderRegex
	{
		get
		{
			if (playerGenderRegex == null)
				playerGenderRegex = new Regex(@"\&(.*?)\|(.*?)\&"); // &male|female&
			return playerGenderRegex;
		}
	}

	static public string Evaluate(string text, IActor actor = null)
	{
		// Evaluate variables {}
		foreach (Match match in VariableRegex.Matches(text))
		{
			string variable = match.Groups[1].Value;
			variable = GameManager.Instance.player.GetVariableToString(variable);
			// Replace swaps every occurrence of the token, so a repeated {gold} is filled on its
			// first match and later matches find nothing left to replace.
			text = text.Replace(match.Value, variable);
		}
		// Npc gender text
		foreach (Match match in ActorGenderRegex.Matches(text))
		{
			// A null actor counts as male: "%he|she%" becomes "he".
			if (actor == null || actor.Gender == Gender.Male)
			{
				text = text.Replace(match.Value, match.Groups[1].Value);
			}
			else
			{
				text = text.Replace(match.Value, match.Groups[2].Value);
			}
		}
		// Player gender text
		foreach (Match match in PlayerGenderRegex.Matches(text))
		{
			if (GameManager.Instance.player.Entity.DialogueController.Gender == Gender.Male)
			{
				text = text.Replace(match.Value, match.Groups[1].Value);
			}
			else
			{
				text = text.Replace(match.Value, match.Groups[2].Value);
			}
		}
		return text;
	}
}
