/*
 * Loads localized game texts from a resource into a dictionary keyed by numeric id when
 * constructed, and serves them by id. The resource name is data/game_texts followed by
 * Globals.gLangPostfix. Each line holds an id, one space, then the text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameTextManager
{
	private Dictionary<int, string> m_gameTexts = new Dictionary<int, string>();
	
	
	public GameTextManager()
	{
		ParseGameText();
	}
	
	
	/// <summary>
	/// A missing id passes false to myassert and returns an empty string.
	/// </summary>
	public string GetGameText(int textId)
	{
		if (m_gameTexts.ContainsKey(textId))
		{
			return m_gameTexts[textId];
		}
		else
		{
			CommonFunctions.myassert(false, "Text not found! TextId " + textId.ToString());
			return string.Empty;
		}
	}
	
	
	/// <summary>
	/// Collects the replacements first and writes them after the loop, because changing a
	/// Dictionary while enumerating it throws InvalidOperationException.
	/// </summary>
	private void ReplaceWord(string from, string to)
	{
		Dictionary<int, string> replacedTexts = new Dictionary<int, string>();
		
		foreach (KeyValuePair<int, string> text in m_gameTexts)
		{
			int index = text.Value.IndexOf(from);
			if (index >= 0)
			{
				string replacedText = text.Value.Replace(from, to);
				replacedTexts[text.Key] = replacedText;
			}
		}
		
		foreach (KeyValuePair<int, string> replacedText in replacedTexts)
		{
			m_gameTexts[replacedText.Key] = replacedText.Value;
		}
	}
	

	private void ParseGameText()
	{
	    TextAsset textAsset = Resources.Load("data/game_texts" + Globals.gLangPostfix) as TextAsset;

		// Splitting on both CR and LF with RemoveEmptyEntries handles either line ending and drops
		// blank lines.
		string[] lines =  textAsset.text.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		if (lines.Length == 0)
		{
			CommonFunctions.myassert(false, "File not found or can't read!");
			return;
		}
		
		foreach (string line in lines)
		{
			if (line.Length == 0)
			{
				continue;
			}
			
			// Any line containing // anywhere is skipped as a comment, even when the slashes sit
			// inside the text.
			if (line.IndexOf("//") != -1)
			{
				continue;
			}
			
			string[] splitedLine = line.Split(' ');
			if (splitedLine.Length < 1)
			{
				continue;
			}
			
			// A line that starts with a space gives an empty first token and is skipped.
			if (splitedLine[0] == string.Empty)
			{
				continue;
			}
			
			
			int textId = -1;

			int spaceIndex = line.IndexOf(' ');
			if (spaceIndex != -1)
			{
				bool result = int.TryParse(line.Substring(0, spaceIndex), out textId);
				if (!result)
				{
					CommonFunctions.myassert(false, string.Empty);
				}
				
				// Everything after the first space is kept, including inner spaces, and only one
				// trailing space is trimmed, so "5 Hello " stores "Hello".
				string text = line.Substring(spaceIndex + 1, line.Length - spaceIndex - 1);
			    string lastText = text;
			    if (lastText != string.Empty)
			    {
			    	char lastChar = text[text.Length - 1];
			        if (lastChar == ' ')
			        {
			            lastText = text.Substring(0, text.Length - 1);
			        }
			    }
				
				m_gameTexts[textId] = lastText;
			}
			else
			// only id on string
			{
				textId = 0;
				
				CommonFunctions.myassert(int.TryParse(line, out textId), string.Empty);
				// An id with no text maps to a single space.
				m_gameTexts[textId] = " ";
			}
		}
	}
}
