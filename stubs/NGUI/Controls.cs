// Stand-in for NGUI's controls: UIButton (isEnabled), UIButtonMessage (a click sends a method name
// to its target), UISlider, UICheckbox, UIGrid (lays out the active children) and UIDraggablePanel.
using System.Linq;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	bool isEnabledValue = true;
	/// <summary>A disabled button takes no clicks (its collider is switched off too).</summary>
	public bool isEnabled
	{
		get { return isEnabledValue; }
		set { isEnabledValue = value; Collider c = GetComponent<Collider>(); if (c != null) c.enabled = value; }
	}
}

public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }
	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;
	public bool includeChildren;

	/// <summary>What a tap on the button does (the start calls it to click): functionName is sent
	/// to the target, or to this object when there is none, with this object as its argument.</summary>
	public void OnClick()
	{
		UIButton button = GetComponent<UIButton>();
		if (!enabled || !gameObject.activeInHierarchy || (button != null && !button.isEnabled)) return;
		if (trigger == Trigger.OnClick) Send();
	}

	void Send()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		GameObject t = target != null ? target : gameObject;
		if (!includeChildren) { t.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver); return; }
		foreach (Transform child in t.GetComponentsInChildren<Transform>())
			child.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

public class UISlider : MonoBehaviour
{
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	float value = 1f;
	/// <summary>0..1; a change is sent to eventReceiver's functionName with the new value.</summary>
	public float sliderValue
	{
		get { return value; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (this.value == v) return;
			this.value = v;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, v, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UICheckbox : MonoBehaviour
{
	public bool isChecked = true;
	void OnClick() { isChecked = !isChecked; }
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }
	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	void Start() { Reposition(); }

	/// <summary>Places the active children cell by cell, rows going down.</summary>
	public void Reposition()
	{
		int x = 0, y = 0;
		foreach (Transform t in transform.Cast<Transform>().Where(c => c.gameObject.activeSelf))
		{
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
	}
}

public class UIDraggablePanel : MonoBehaviour
{
	Vector3? home;

	void Awake() { home = transform.localPosition; }

	/// <summary>Back to where the panel started.</summary>
	public void ResetPosition()
	{
		if (home == null) home = transform.localPosition;
		transform.localPosition = home.Value;
	}

	public void MoveRelative(Vector3 relative)
	{
		if (home == null) home = transform.localPosition;
		transform.localPosition += relative;
	}
}
