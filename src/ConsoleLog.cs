/*
 * Keeps a rolling log of at most MAX_LINES strings, which GetLog joins in order with no separator
 * added.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;

public class ConsoleLog 
{
	public List<string> list;
	private int MAX_LINES = 100;

	public ConsoleLog()
	{
		list = new List<string>();
	}

	public void Add(string s)
	{
		list.Add(s);
		if (list.Count > MAX_LINES)
		{
			// Drops the oldest entries first, so the 101st Add removes one.
			list.RemoveRange(0, list.Count - MAX_LINES);		
		}
	}

	public void Clear()
	{
		list.Clear();
	}

	public string GetLog()
	{
		StringBuilder sb = new StringBuilder();
		foreach(string s in list)
		{
			sb.Append(s);
		}
		return sb.ToString();
	}
}
