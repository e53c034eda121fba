using Mimenia.SDK.Road;
using UnityEngine;

// The frame on the ground over the run of road or path the player tapped (RoadBase.GetLine): it
// covers the cells of the run, and Hide takes it away when the selection ends.
public class RoadHighlight : MonoBehaviour
{
	public static RoadHighlight instance;

	public bool IsShown { get; private set; }
	// The highlighted cells, or null.
	public RoadPoint[] Line { get; private set; }
	// The world rectangle (x, z) the cells cover.
	public Rect Area { get; private set; }

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public void HighlightLine(RoadPoint[] _line)
	{
		if (_line == null || _line.Length == 0)
		{
			Hide();
			return;
		}

		var first = _line[0].GetPointWorldRect();
		float xMin = first.xMin, yMin = first.yMin, xMax = first.xMax, yMax = first.yMax;
		for (int i = 1; i < _line.Length; i++)
		{
			var rect = _line[i].GetPointWorldRect();
			xMin = Mathf.Min(xMin, rect.xMin);
			yMin = Mathf.Min(yMin, rect.yMin);
			xMax = Mathf.Max(xMax, rect.xMax);
			yMax = Mathf.Max(yMax, rect.yMax);
		}
		var area = new Rect(xMin, yMin, xMax - xMin, yMax - yMin);

		Line = _line;
		Area = area;
		transform.position = new Vector3(area.center.x, 0f, area.center.y);
		transform.localScale = new Vector3(area.width, 1f, area.height);
		IsShown = true;
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		Line = null;
		IsShown = false;
		gameObject.SetActive(false);
	}
}
