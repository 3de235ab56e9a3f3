// Stand-in for the EZ GUI package: only the members the game's scripts use. Text goes to the
// console, which plays the part of the screen; nothing is drawn.
using System.Collections;
using UnityEngine;

// Stand-in for EZ GUI's SpriteText: a line of text whose changes are printed to the console.
public class SpriteText : MonoBehaviour
{
	public enum Anchor_Pos
	{
		Upper_Left,
		Upper_Center,
		Upper_Right,
		Middle_Left,
		Middle_Center,
		Middle_Right,
		Lower_Left,
		Lower_Center,
		Lower_Right
	}

	public Anchor_Pos anchor;
	public Color color = Color.white;
	public string text = "";

	public Color Color
	{
		get { return color; }
		set { color = value; }
	}

	public string Text
	{
		get { return text; }
		set
		{
			if (value == text)
				return;
			text = value;
			Debug.Log("[" + gameObject.name + "] " + text);
		}
	}
}

// Stand-in for EZ GUI's UIPanel: a panel that slides in or out over a short real-time transition.
// Panels move, they are not deactivated.
public class UIPanel : MonoBehaviour
{
	public float transitionDuration = 0.3f;

	public bool IsTransitioning { get; private set; }

	// Counts transitions started, so an older transition does not end a newer one early.
	int _transition;

	public void BringIn()
	{
		Debug.Log("Panel in: " + name);
		StartTransition();
	}

	public void Dismiss()
	{
		Debug.Log("Panel out: " + name);
		StartTransition();
	}

	void StartTransition()
	{
		_transition++;
		IsTransitioning = true;
		StartCoroutine(Transition(_transition));
	}

	// Uses real time, like the game's LoadController, so a zero timeScale does not stall it.
	IEnumerator Transition(int id)
	{
		float t = 0;
		float lastTime = Time.realtimeSinceStartup;
		while (t < transitionDuration)
		{
			yield return null;
			t += Time.realtimeSinceStartup - lastTime;
			lastTime = Time.realtimeSinceStartup;
		}
		if (id == _transition)
			IsTransitioning = false;
	}
}

// Stand-in for EZ GUI's UIPanelManager: shows one of its child panels at a time.
public class UIPanelManager : MonoBehaviour
{
	UIPanel _current;

	// Brings in the descendant panel with that GameObject name, dismissing the one shown last.
	// An unknown name does nothing.
	public void BringIn(string panelName)
	{
		UIPanel found = null;
		foreach (UIPanel panel in GetComponentsInChildren<UIPanel>())
		{
			if (panel.gameObject.name == panelName)
			{
				found = panel;
				break;
			}
		}
		if (found == null)
			return;
		if (_current != null && _current != found)
			_current.Dismiss();
		found.BringIn();
		_current = found;
	}
}

// Stand-in for EZ GUI's UIButton: only the target of its press, which the game sets up.
public class UIButton : MonoBehaviour
{
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke;
}

// Stand-in for EZ GUI's PackedSprite: a tinted sprite with numbered animations.
[RequireComponent(typeof(MeshRenderer))]
public class PackedSprite : MonoBehaviour
{
	public Color color = Color.white;

	public Color Color
	{
		get { return color; }
		set { color = value; }
	}

	public int CurAnimIndex { get; private set; }

	public void PlayAnim(int index)
	{
		CurAnimIndex = index;
	}

	// Restarts the animation in EZ GUI; here there are no frames, so it only sets the index.
	public void DoAnim(int index)
	{
		CurAnimIndex = index;
	}
}

// Stand-in for EZ GUI's Sprite: a tinted quad with a size and a UV rectangle.
[RequireComponent(typeof(MeshRenderer))]
public class Sprite : MonoBehaviour
{
	public Color color = Color.white;
	public float width;
	public float height;
	public Rect uvRect;

	public Color Color
	{
		get { return color; }
		set { color = value; }
	}

	public void SetSize(float width, float height)
	{
		this.width = width;
		this.height = height;
	}

	public void SetUVs(Rect uvs)
	{
		uvRect = uvs;
	}

	// Would rebuild the mesh's UVs from uvRect; there is no mesh or renderer to update here.
	public void UpdateUVs()
	{
	}
}
