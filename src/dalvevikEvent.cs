// One named event of a dalvevikEventScript; status shows its progress on the GM console.
public class dalvevikEvent
{
	public string name = string.Empty;
	public string script = string.Empty;
	public string status = string.Empty;
	public bool display = true;
}
