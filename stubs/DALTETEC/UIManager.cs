// Replaces the in-house framework's UI manager and helpers (UIManager, UIHelper, DaltavikUIManager,
// Fader, OverlaysLayer): atlases and fonts read from a plain text file, the page controller run each
// frame, mouse input dispatched to buttons, fades, and a Draw pass that lists what is on screen.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DALTETEC.Math;
using DALTETEC.UI;
using UnityEngine;

public class UIManager : MonoBehaviour
{
	static UIManager instance;

	/// <summary>The atlas file: "font NAME GLYPHWIDTH LINEHEIGHT" and "BATCH OVERLAY X Y W H" lines.</summary>
	public string atlasPath;
	public UIController controller;

	readonly Dictionary<string, OverlaysBatch> batches = new Dictionary<string, OverlaysBatch>();
	readonly Dictionary<string, BitmapFont> fonts = new Dictionary<string, BitmapFont>();
	readonly List<UIElement> elements = new List<UIElement>();
	readonly List<Button> buttons = new List<Button>();
	readonly List<PopupsHolder> holders = new List<PopupsHolder>();
	Button pressed;

	public static UIManager Instance { get { return instance; } }

	void Awake()
	{
		instance = this;
		foreach (string line in File.ReadAllLines(atlasPath))
		{
			string[] p = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
			if (p.Length == 0 || p[0].StartsWith("#")) continue;
			if (p[0] == "font")
			{
				fonts[p[1]] = new BitmapFont { name = p[1], glyphWidth = F(p[2]), lineHeight = F(p[3]) };
				continue;
			}
			OverlaysBatch batch;
			if (!batches.TryGetValue(p[0], out batch)) batches[p[0]] = batch = new OverlaysBatch(p[0]);
			batch.rects[p[1]] = new Rect(F(p[2]), F(p[3]), F(p[4]), F(p[5]));
		}
	}

	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	public BitmapFont GetFont(string name) { return fonts[name]; }
	public OverlaysBatch GetBatch(string name) { return batches[name]; }
	public Rect GetOverlayRect(string batchName, string overlayName) { return batches[batchName].rects[overlayName]; }

	/// <summary>The batch holding an overlay or skin of that name.</summary>
	internal OverlaysBatch BatchOf(string overlayName)
	{
		return batches.Values.First(b => b.rects.ContainsKey(overlayName));
	}

	public Button AddButton(Overlay up, Overlay pressed, Overlay selected, Overlay disabled)
	{
		return Button.Make(up, pressed, selected, disabled);
	}

	public Button AddButton(Composition up, Composition pressed, Composition selected, Composition disabled)
	{
		return Button.Make(up, pressed, selected, disabled);
	}

	/// <summary>Removes the button with everything it shows.</summary>
	public void DestroyButton(Button button)
	{
		buttons.Remove(button);
		foreach (UIElement e in button.Parts) elements.Remove(e);
		if (pressed == button) pressed = null;
	}

	public PopupsHolder RegisterPopupsHolder(string name)
	{
		PopupsHolder h = new PopupsHolder(name);
		holders.Add(h);
		return h;
	}

	/// <summary>A press begun in the old level does not carry into the new one.</summary>
	public void OnNewLevelLoaded() { pressed = null; }

	internal void Add(UIElement e) { elements.Add(e); }
	internal void Remove(UIElement e) { elements.Remove(e); }
	internal void Add(Button b) { buttons.Add(b); }

	void Update()
	{
		Vector3 m = Input.mousePosition;
		Vector2 at = new Vector2(m.x, Screen.height - m.y);
		if (Input.GetMouseButtonDown(0))
		{
			pressed = ButtonAt(at);
			if (pressed != null)
			{
				pressed.Pressed = true;
				if (pressed.onPressed != null) pressed.onPressed();
			}
		}
		if (Input.GetMouseButtonUp(0) && pressed != null)
		{
			Button b = pressed;
			pressed = null;
			b.Pressed = false;
			if (buttons.Contains(b) && Clickable(b) && b.ScreenRect.Contains(at) && b.onRelease != null) b.onRelease();
		}
		if (controller != null) controller.Exec();
	}

	void OnGUI()
	{
		if (controller != null) controller.GUI();
	}

	static bool Clickable(Button b) { return b.Visibility && b.State == Button.StateType.Normal; }

	/// <summary>The topmost clickable button under a point: a shown popup's buttons first, then the newest.</summary>
	Button ButtonAt(Vector2 at)
	{
		IEnumerable<Button> under = buttons.Where(b => Clickable(b) && b.ScreenRect.Contains(at)).Reverse();
		Button inPopup = under.FirstOrDefault(b => holders.Any(h => h.FrontPopup != null && h.FrontPopup.Owns(b)));
		return inPopup ?? under.FirstOrDefault();
	}

	/// <summary>What the screen shows, one thing a line, back to front.</summary>
	public List<string> Draw()
	{
		List<string> lines = new List<string>();
		// The fade covers the 3D scene; the UI stays on top of it (the loading page is read through it).
		Fader fader = GetComponent<Fader>();
		if (fader != null && fader.Alpha > 0.001f) lines.Add(string.Format("fade to black {0:F0}% (the 3D scene, under the UI)", fader.Alpha * 100));
		foreach (UIElement e in elements)
			if (e.Visibility && e.owner == null && e.Color.a > 0.01f) lines.Add(e.Describe());
		foreach (Button b in buttons)
			if (b.Visibility) lines.Add(b.Describe());
		foreach (PopupsHolder h in holders)
			if (h.FrontPopup != null) lines.Add("popups " + h.name + ": " + string.Join(", ", h.Stack.Select(p => p.name)));
		if (DaltavikUIManager.Instance.showLangSelector) lines.Add("language selector");
		return lines;
	}
}

/// <summary>Ready-made buttons, panels and texts from skin and overlay names.</summary>
public class UIHelper
{
	static UIHelper instance;
	public static UIHelper Instance { get { return instance ?? (instance = new UIHelper()); } }

	public Button CreateButton(string name, UIRect rect, string text)
	{
		OverlaysBatch batch = UIManager.Instance.BatchOf(name);
		Rect image = batch.rects[name];
		Button b = UIManager.Instance.AddButton(
			new Composition(batch, DALTETECMatrix4x4.identity, rect, rect, image, true, Color.white),
			new Composition(batch, DALTETECMatrix4x4.identity, rect, rect, image, true, Color.white),
			null, null);
		b.skin = name;
		BitmapFontText label = CreateText("myriad_medium", BitmapFontText.TextAlign.MiddleCenter, rect, text);
		b.SetLabel(label);
		return b;
	}

	/// <summary>A button at (x, y) in screen fractions, as large as its skin.</summary>
	public Button CreateButton(string name, float x, float y, string text)
	{
		Rect image = UIManager.Instance.BatchOf(name).rects[name];
		return CreateButton(name, new UIRect(x, y, image.width / Screen.width, image.height / Screen.height), text);
	}

	public Composition CreateComposition(string name, Rect rect)
	{
		OverlaysBatch batch = UIManager.Instance.BatchOf(name);
		return new Composition(batch, DALTETECMatrix4x4.identity, (UIRect)rect, (UIRect)rect, batch.rects[name], true, Color.white);
	}

	public BitmapFontText CreateText(string fontName, BitmapFontText.TextAlign align, UIRect rect, string text)
	{
		BitmapFontText t = new BitmapFontText();
		t.Font = UIManager.Instance.GetFont(fontName);
		t.Align = align;
		t.ScreenRect = rect;
		t.Text = text;
		return t;
	}
}

/// <summary>The portal's UI manager: whether the language selector shows on the page.</summary>
public class DaltavikUIManager
{
	static DaltavikUIManager instance;
	public static DaltavikUIManager Instance { get { return instance ?? (instance = new DaltavikUIManager()); } }
	public bool showLangSelector;
}

/// <summary>A layer of overlays bound to a level's camera; it leaves the level before it is unloaded.</summary>
public class OverlaysLayer : MonoBehaviour
{
	public void OnLoadNewLevel() { transform.parent = null; }
}

/// <summary>Fades the screen to black (out) and back (in) over real time, so it runs during a pause.</summary>
public class Fader : MonoBehaviour
{
	float from, to, start, duration;

	public float Alpha { get; private set; }

	public void StartFadeIn(float duration) { Begin(1f, 0f, duration); }
	public void StartFadeOut(float duration) { Begin(Alpha, 1f, duration); }

	void Begin(float from, float to, float duration)
	{
		this.from = from; this.to = to; this.duration = duration;
		start = Time.realtimeSinceStartup;
		Alpha = from;
	}

	void Update()
	{
		if (duration <= 0f) return;
		float t = Mathf.Clamp01((Time.realtimeSinceStartup - start) / duration);
		Alpha = from + (to - from) * t;
	}
}

/// <summary>Stand-in for the games portal SDK: it keeps its listeners; there is no portal to reach.</summary>
public class SpilGames
{
	static SpilGames instance;
	public static SpilGames Instance { get { return instance ?? (instance = new SpilGames()); } }
	public List<GameObject> listeners = new List<GameObject>();

	public void initialize()
	{
		Debug.Log("SpilGames initialize: no portal here, " + listeners.Count + " listener(s) kept");
	}
}
