using UnityEngine;

// A chat line built from a format with %1 and %2, each part in its own colour.
public class dalvevikChatMessage
{
	public string format;
	public string arg1;
	public string arg2;
	public Color c0;
	public Color c1;
	public Color c2;
	public string chatMsgID = string.Empty;

	public dalvevikChatMessage(string format, Color c0, string arg1, Color c1, string arg2, Color c2)
	{
		this.format = format;
		this.c0 = c0;
		this.arg1 = arg1;
		this.c1 = c1;
		this.arg2 = arg2;
		this.c2 = c2;
	}

	static string Span(Color c, string s)
	{
		return "<span style=\"color:" + UIHelper.ColorToHex(c) + "\">" + s + "</span>";
	}

	// The message as HTML for the HUD's chat; the arguments are escaped, so they show as typed.
	public string ToHTML()
	{
		string s = format.Replace("%1", "\u0001").Replace("%2", "\u0002");
		s = s.Replace("\u0001", Span(c1, dalvevikChat.Escape(arg1))).Replace("\u0002", Span(c2, dalvevikChat.Escape(arg2)));
		return Span(c0, s);
	}
}
