// Replaces the in-house framework's UI layer (DALTETEC.UI): a page state machine, screen rects,
// overlays and compositions from named atlas batches, bitmap-font texts, buttons that take a mouse
// press and release, and popups kept as a named stack. Nothing is drawn: UIManager.Draw lists what
// a person would see.
using System.Collections.Generic;
using System.Linq;
using DALTETEC.Math;
using UnityEngine;

namespace DALTETEC.UI
{
	/// <summary>Int states with enter, exec, GUI and exit handlers.</summary>
	public class UIController
	{
		public delegate void StateCallback(UIController self, float time);

		class Handlers { public StateCallback enter, exec, gui, exit; }

		readonly Dictionary<int, Handlers> states = new Dictionary<int, Handlers>();
		int state = -1;

		static float Now { get { return TimeManager.Instance.MasterSource.TotalTime; } }

		/// <summary>Setting it runs the old state's exit and the new state's enter, even for the same number.</summary>
		public int State
		{
			get { return state; }
			set
			{
				Handlers h;
				Debug.Log("UIController: state " + state + " -> " + value);
				if (states.TryGetValue(state, out h) && h.exit != null) h.exit(this, Now);
				state = value;
				if (states.TryGetValue(state, out h) && h.enter != null) h.enter(this, Now);
			}
		}

		public void AddState(int state, StateCallback onEnter, StateCallback onExec, StateCallback onExit)
		{
			AddState(state, onEnter, onExec, null, onExit);
		}

		public void AddState(int state, StateCallback onEnter, StateCallback onExec, StateCallback onGUI, StateCallback onExit)
		{
			states[state] = new Handlers { enter = onEnter, exec = onExec, gui = onGUI, exit = onExit };
		}

		internal void Exec()
		{
			Handlers h;
			if (states.TryGetValue(state, out h) && h.exec != null) h.exec(this, Now);
		}

		internal void GUI()
		{
			Handlers h;
			if (states.TryGetValue(state, out h) && h.gui != null) h.gui(this, Now);
		}
	}

	/// <summary>A rect in fractions of the screen.</summary>
	public struct UIRect
	{
		public float x, y, width, height;
		public UIRect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public static implicit operator Rect(UIRect r)
		{
			return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height);
		}
		public static explicit operator UIRect(Rect r)
		{
			return new UIRect(r.x / Screen.width, r.y / Screen.height, r.width / Screen.width, r.height / Screen.height);
		}
	}

	public class BitmapFont
	{
		public string name;
		public float glyphWidth, lineHeight;
	}

	/// <summary>A named atlas: the pixel rect of each overlay in it.</summary>
	public class OverlaysBatch
	{
		public readonly string name;
		internal readonly Dictionary<string, Rect> rects = new Dictionary<string, Rect>();
		public Vector2 TextureOffset;
		public OverlaysBatch(string name) { this.name = name; }
		internal string NameOf(Rect imageRect)
		{
			foreach (KeyValuePair<string, Rect> kv in rects)
				if (imageRect.x == kv.Value.x && imageRect.y == kv.Value.y) return kv.Key;
			// A cropped image (a bar filling up) still lies inside its overlay's rect.
			foreach (KeyValuePair<string, Rect> kv in rects)
				if (imageRect.x >= kv.Value.x && imageRect.x < kv.Value.xMax && imageRect.y >= kv.Value.y && imageRect.y <= kv.Value.yMax) return kv.Key;
			return "(" + imageRect.x + "," + imageRect.y + ")";
		}
	}

	/// <summary>Anything UIManager shows: overlays, compositions and texts.</summary>
	public abstract class UIElement
	{
		public Rect ScreenRect { get; set; }
		public Color Color { get; set; }
		public bool Visibility { get; set; }
		internal Button owner;

		protected UIElement()
		{
			Visibility = true;
			Color = Color.white;
			UIManager.Instance.Add(this);
		}

		public void Destroy() { UIManager.Instance.Remove(this); }

		internal abstract string Describe();

		internal static string Where(Rect r)
		{
			return string.Format("({0:F0},{1:F0} {2:F0}x{3:F0})", r.x, r.y, r.width, r.height);
		}
		internal string Alpha { get { return Color.a < 0.999f ? string.Format(" alpha {0:F2}", Color.a) : ""; } }
	}

	public class Overlay : UIElement
	{
		readonly OverlaysBatch batch;
		public Rect ImageRect { get; set; }
		public DALTETECMatrix4x4 Transform { get; set; }

		public Overlay(OverlaysBatch batch, DALTETECMatrix4x4 transform, UIRect screenRect, Rect imageRect, Color color)
		{
			this.batch = batch;
			Transform = transform;
			ScreenRect = screenRect;
			ImageRect = imageRect;
			Color = color;
		}

		/// <summary>A scale about a pivot point, for texts that grow in place.</summary>
		public static DALTETECMatrix4x4 ScaleAroundPivot(Vector2 scale, Vector2 pivot)
		{
			return DALTETECMatrix4x4.TRS(new DALTETECVector3(pivot.x * (1 - scale.x), pivot.y * (1 - scale.y), 0),
				DALTETECQuaternion.identity, new DALTETECVector3(scale.x, scale.y, 1));
		}

		internal override string Describe()
		{
			return "overlay " + batch.name + "/" + batch.NameOf(ImageRect) + " " + Where(ScreenRect) + Alpha;
		}
	}

	/// <summary>A panel stretched from an atlas image over a screen rect.</summary>
	public class Composition : UIElement
	{
		readonly OverlaysBatch batch;
		readonly Rect imageRect;

		public Composition(OverlaysBatch batch, DALTETECMatrix4x4 transform, UIRect core, UIRect screenRect, Rect imageRect, bool flag, Color color)
		{
			this.batch = batch;
			this.imageRect = imageRect;
			ScreenRect = screenRect;
			Color = color;
		}

		internal override string Describe()
		{
			return "panel " + batch.NameOf(imageRect) + " " + Where(ScreenRect) + Alpha;
		}
	}

	public class BitmapFontText : UIElement
	{
		public enum TextAlign { UpLeft = 0, UpCenter = 1, UpRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5 }

		protected string text = "";
		public BitmapFont Font { get; set; }
		public virtual string Text { get { return text; } set { text = value ?? ""; } }
		public TextAlign Align { get; set; }
		public DALTETECMatrix4x4 Transform { get; set; }

		public BitmapFontText() { Transform = DALTETECMatrix4x4.identity; }

		/// <summary>Width and height in pixels, from the font's glyph size and the text's lines.</summary>
		public Vector2 TextSize
		{
			get
			{
				string[] lines = Text.Split('\n');
				float gw = Font == null ? 8 : Font.glyphWidth, lh = Font == null ? 16 : Font.lineHeight;
				return new Vector2(lines.Max(l => l.Length) * gw * Transform.scale.x, lines.Length * lh * Transform.scale.y);
			}
		}

		internal override string Describe()
		{
			return "text \"" + Text + "\" " + Where(ScreenRect) + Alpha;
		}
	}

	/// <summary>A clickable rect: a mouse press inside it calls onPressed, the release inside it onRelease.</summary>
	public class Button
	{
		public delegate void Event();
		public enum StateType { Normal = 0, Disabled = 1 }

		public Event onPressed;
		public Event onRelease;
		internal string skin = "";
		internal BitmapFontText label;
		readonly UIElement up, pressed, disabled;
		readonly UIElement[] parts;
		bool visibility = true;
		bool isPressed;
		StateType state = StateType.Normal;
		Color textColor = Color.white;

		protected Button(UIElement up, UIElement pressed, UIElement selected, UIElement disabled)
		{
			this.up = up;
			this.pressed = pressed;
			this.disabled = disabled;
			parts = new[] { up, pressed, selected, disabled }.Where(p => p != null).ToArray();
			foreach (UIElement p in parts) p.owner = this;
			UIManager.Instance.Add(this);
			Sync();
		}

		internal static Button Make(UIElement up, UIElement pressed, UIElement selected, UIElement disabled)
		{
			return new Button(up, pressed, selected, disabled);
		}

		public bool Visibility { get { return visibility; } set { visibility = value; Sync(); } }
		public StateType State { get { return state; } set { state = value; Sync(); } }
		public Color TextColor
		{
			get { return textColor; }
			set { textColor = value; if (label != null) label.Color = value; }
		}
		internal Rect ScreenRect { get { return up.ScreenRect; } }
		internal bool Pressed { get { return isPressed; } set { isPressed = value; Sync(); } }
		internal IEnumerable<UIElement> Parts { get { return label == null ? parts : parts.Concat(new[] { label }); } }

		internal void SetLabel(BitmapFontText text)
		{
			label = text;
			label.owner = this;
			label.Color = textColor;
			Sync();
		}

		void Sync()
		{
			bool off = state == StateType.Disabled && disabled != null;
			bool down = isPressed && pressed != null && !off;
			foreach (UIElement p in parts) p.Visibility = false;
			UIElement shown = off ? disabled : down ? pressed : up;
			shown.Visibility = visibility;
			if (label != null) label.Visibility = visibility;
		}

		internal string Describe()
		{
			string text = label != null && label.Text.Length > 0 ? string.Format(" \"{0}\" #{1:X2}{2:X2}{3:X2}", label.Text,
				(int)(textColor.r * 255), (int)(textColor.g * 255), (int)(textColor.b * 255)) : "";
			return "button " + skin + text + " " + UIElement.Where(ScreenRect) + (state == StateType.Disabled ? " [disabled]" : "");
		}
	}

	/// <summary>A group of buttons, overlays and texts shown and hidden together.</summary>
	public class Popup
	{
		public readonly string name;
		readonly List<Button> buttons = new List<Button>();
		readonly List<UIElement> elements = new List<UIElement>();
		readonly Dictionary<string, BitmapFontText> texts = new Dictionary<string, BitmapFontText>();
		bool shown;

		public Popup(string name) { this.name = name; }

		public void AddButton(Button button) { buttons.Add(button); button.Visibility = shown; }
		public void AddOverlay(Overlay overlay) { elements.Add(overlay); overlay.Visibility = shown; }
		public void AddText(string name, BitmapFontText text) { texts[name] = text; AddText(text); }
		public void AddText(BitmapFontText text) { elements.Add(text); text.Visibility = shown; }

		internal bool Shown
		{
			get { return shown; }
			set
			{
				shown = value;
				foreach (Button b in buttons) b.Visibility = value;
				foreach (UIElement e in elements) e.Visibility = value;
			}
		}
		internal bool Owns(Button b) { return buttons.Contains(b); }
	}

	/// <summary>Popups by name; Push shows one on top of the stack, Pop hides the front one.</summary>
	public class PopupsHolder
	{
		public readonly string name;
		readonly Dictionary<string, Popup> popups = new Dictionary<string, Popup>();
		readonly List<Popup> stack = new List<Popup>();

		public PopupsHolder(string name) { this.name = name; }

		public Popup FrontPopup { get { return stack.Count > 0 ? stack[stack.Count - 1] : null; } }

		public Popup CreatePopup(string name)
		{
			Popup p = new Popup(name);
			popups[name] = p;
			return p;
		}

		public void Push(string name)
		{
			Popup p = popups[name];
			stack.Add(p);
			p.Shown = true;
		}

		public void Pop()
		{
			Popup p = FrontPopup;
			if (p == null) return;
			stack.RemoveAt(stack.Count - 1);
			p.Shown = false;
		}

		public bool IsInStack(string name) { return stack.Any(p => p.name == name); }
		internal IEnumerable<Popup> Stack { get { return stack; } }
	}

	/// <summary>The animated fire of the boost bar: each call moves the FireFX batch to a frame.</summary>
	public class FireFX : MonoBehaviour
	{
		public int frames = 8;

		public void UpdateTexture(float frame)
		{
			int f = ((int)frame % frames + frames) % frames;
			UIManager.Instance.GetBatch("FireFX").TextureOffset = new Vector2((float)f / frames, 0);
		}
	}
}

namespace DALTETEC.UI.spill
{
	/// <summary>A text whose Text may be a "{key}"; with no string table here, the key shows as given.</summary>
	public class DaltavikBitmapFontText : BitmapFontText
	{
		public string BaseText { get { return text; } }
		public bool MultiLine { get; set; }
	}

	public class SpilBitmapFontText : BitmapFontText
	{
		public Vector2 Position { get; set; }
	}

	public class DaltavikButton : Button
	{
		public DaltavikButton(Composition up, Composition pressed, Composition selected, Composition disabled)
			: base(up, pressed, selected, disabled) { }
	}
}
