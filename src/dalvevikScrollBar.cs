using UnityEngine;

// The scroll bar of a menu list: listScroll is the list's GUILayout scroll position. DrawScrollBar draws the bar in
// scrollRect; a press or drag inside scrollRectFudge (the bar widened for fingers) moves the list to that row.
public class dalvevikScrollBar
{
	public Vector2 listScroll = Vector2.zero;
	public Rect scrollRect;
	public Rect scrollRectFudge;

	private float rowSize = 1f;

	public void DrawScrollBar(int visibleRows, int totalRows, float rowHeight, float xScale, float yScale)
	{
		rowSize = rowHeight * yScale;
		float maxRow = Mathf.Max(0, totalRows - visibleRows);
		float row = GUI.VerticalScrollbar(scrollRect, listScroll.y / rowSize, visibleRows, 0f, totalRows);

		if (Input.GetMouseButton(0)) {
			Vector2 pos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			if (scrollRectFudge.Contains(pos)) row = (pos.y - scrollRect.y) / scrollRect.height * totalRows - visibleRows / 2f;
		}

		listScroll.y = Mathf.Clamp(row, 0f, maxRow) * rowSize;
	}

	public void JumpTo(int row)
	{
		listScroll.y = row * rowSize;
	}
}
