/*
 * Spawns floating text labels anchored to a tile or unit and animates them. A static factory
 * instantiates the prefab and applies a motion style (permanent, transient or bouncy). The caller
 * then chains an Init overload to anchor the label and set its text, colour and offset, and
 * WithSize may follow. Transient and bouncy labels destroy themselves when their tween ends.
 * Permanent ones stay until FadeOut runs, or until Update finds no child transforms.
 */
using DG.Tweening;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using UnityEngine;

public class TextFeedback : AnchoredUI
{
	public class TextFeedbackParams
	{
		public string text;

		public Color color;

		public TextFeedbackParams(string s, Color c)
		{
			text = s;
			color = c;
		}
	}

	public enum Color
	{
		NONE,
		RED,
		PURPLE,
		WHITE,
		GREEN,
		YELLOW,
		BLUE,
		BLACK
	}

	public TMPro.TMP_Text text;

	public Transform tweener;

	public static TextFeedback New()
	{
		return Object.Instantiate(Managers.UI.textFeedbackPrefab, Managers.UI.textFeedbackHolder);
	}

	public static TextFeedback NewPermanent()
	{
		return New().WithPermanent();
	}

	public static TextFeedback NewTransient(float duration = 0.75f)
	{
		return New().WithTransient(duration);
	}

	public static TextFeedback NewBouncy()
	{
		return New().WithBouncy();
	}

	private TextFeedback WithPermanent()
	{
		// Starts 5 units low and rises back over 1 second, so the label settles at its resting
		// height; this style never schedules its own destruction.
		tweener.AddLocalY(-5f);
		tweener.MoveLocalYBy(5f, 1f);
		return this;
	}

	private TextFeedback WithTransient(float duration)
	{
		tweener.MoveLocalYBy(15f, 1f);
		// With the default duration of 0.75, the fade destroys the object before the 1 second rise
		// has finished.
		text.TweenAlphaTo(0f, duration).ThenDestroy(base.gameObject);
		return this;
	}

	private TextFeedback WithBouncy()
	{
		// Drifts sideways by a random amount between -100 and 100 while rising 35 and shrinking to
		// zero, and destruction is tied to the end of the 1 second scale tween.
		tweener.MoveLocalXBy(RandomUtils.Random(this, -100, 100), 1f, Style.InQuad);
		tweener.MoveLocalYBy(35f, 1f, Style.OutSine);
		tweener.ScaleTo(0f, 1f).ThenDestroy(base.gameObject);
		// Relative to the prefab's font size; a later WithSize call replaces it with an absolute
		// size.
		text.fontSize += 5f;
		return this;
	}

	public TextFeedback Init(IDamageableEntity e, string s, Color color)
	{
		return this.AnchorToTile(this, e.GetTile()).Init(s, color, Vector3.zero);
	}

	public TextFeedback Init(Unit u, string s, Color color)
	{
		return this.AnchorToUnit(this, u).Init(s, color, Vector3.zero);
	}

	public TextFeedback Init(Tile t, string s, Color color)
	{
		return this.AnchorToTile(this, t).Init(s, color, Vector3.zero);
	}

	public TextFeedback Init(Tile t, int i, Color color)
	{
		return this.AnchorToTile(this, t).Init(i.ToString(), color, Vector3.zero);
	}

	public TextFeedback InitRandomOffset(Tile t, string s, Color color)
	{
		// The offset is a random point within radius 30, which spreads several labels placed on
		// the same tile.
		return this.AnchorToTile(this, t).Init(s, color, Vector3Utils.RandomInsideSphere(this, 30f));
	}

	public TextFeedback Init(Unit u, string s, UnityEngine.Color color)
	{
		return this.AnchorToUnit(this, u).Init(s, color, Vector3.zero);
	}

	public TextFeedback Init(Tile t, string s, UnityEngine.Color color)
	{
		return this.AnchorToTile(this, t).Init(s, color, Vector3.zero);
	}

	public TextFeedback Init(Tile t, int i, UnityEngine.Color color)
	{
		return this.AnchorToTile(this, t).Init(i.ToString(), color, Vector3.zero);
	}

	public TextFeedback InitRandomOffset(Tile t, string s, UnityEngine.Color color)
	{
		return this.AnchorToTile(this, t).Init(s, color, Vector3Utils.RandomInsideSphere(this, 30f));
	}

	/// <summary>
	/// Maps the palette enum to colours from the configured UI data. NONE, or any other value,
	/// gives default(UnityEngine.Color), which is all zeros including alpha, so the text is
	/// invisible.
	/// </summary>
	private TextFeedback Init(string s, Color color, Vector3 offset)
	{
		text.text = s;
		this.offset = offset;
		// Names the GameObject after its text, so text Miss gives the name "Miss" feedback.
		base.name = "\"" + s + "\" feedback";
		text.color = color switch
		{
			Color.RED => Managers.UI.data.red, 
			Color.PURPLE => Managers.UI.data.purple, 
			Color.WHITE => Managers.UI.data.white, 
			Color.GREEN => Managers.UI.data.green, 
			Color.YELLOW => Managers.UI.data.yellow, 
			Color.BLUE => Managers.UI.data.blue, 
			Color.BLACK => Managers.UI.data.black, 
			_ => default(UnityEngine.Color), 
		};
		// Runs one Update pass right away, including the base AnchoredUI update and the
		// no-children check, instead of waiting for the next frame.
		Update();
		return this;
	}

	private TextFeedback Init(string s, UnityEngine.Color color, Vector3 offset)
	{
		text.text = s;
		this.offset = offset;
		base.name = "\"" + s + "\" feedback";
		text.color = color;
		Update();
		return this;
	}

	public TextFeedback WithSize(int i)
	{
		text.fontSize = i;
		return this;
	}

	public override void Update()
	{
		base.Update();
		// A label with no child transforms left removes itself.
		if (TransformUtils.Children(this).Count == 0)
		{
			Object.Destroy(base.gameObject);
		}
	}

	/// <summary>
	/// Dismisses a label, mainly a permanent one: it rises 10 and fades over the duration, then the
	/// object is destroyed.
	/// </summary>
	public void FadeOut(float duration = 0.25f)
	{
		tweener.MoveLocalYBy(10f, duration);
		text.TweenAlphaTo(0f, duration).ThenDestroy(base.gameObject);
	}

	public void OnDestroy()
	{
		// Clears the shared warning references only when they point to this label, so they don't
		// keep referring to a destroyed object.
		if (Managers.UI.coverWarning == this)
		{
			Managers.UI.coverWarning = null;
		}
		if (Managers.UI.darknessWarning == this)
		{
			Managers.UI.darknessWarning = null;
		}
	}
}
