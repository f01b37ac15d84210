/// <summary>
/// Pairs an id string with its current string value; both start null.
/// </summary>
internal class dalvevikStringCache {
	public string id;
	public string currentValue;
}
