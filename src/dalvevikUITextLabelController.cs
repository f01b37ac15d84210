using UnityEngine;
using UnityEngine.UI;

// A world-space name label under the UI canvas that follows its object's stats.
public class dalvevikUITextLabelController : MonoBehaviour
{
	public Text label;
	private dalvevikStats stats;

	public void Setup(UIHelper helper, dalvevikStats stats)
	{
		this.stats = stats;
		if (label == null) label = GetComponent<Text>();
		Update();
	}

	void Update()
	{
		if (stats == null)
		{
			Destroy(gameObject);
			return;
		}
		label.text = stats.objectName;
		label.color = UIHelper.HexToColor(stats.labelColor);
		label.enabled = stats.labelIsVisible;
		transform.localPosition = new Vector3(stats.labelRect.x, stats.labelRect.y, 0);
	}
}
