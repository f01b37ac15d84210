/// <summary>
/// Pairs a text, empty rather than null by default, with an active flag that starts false.
/// </summary>
public class SubButton
{
	public string text = string.Empty;
	public bool active;
}
