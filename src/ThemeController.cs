/*
 * Holds the list of themes and the current theme, notifies subscribers when it changes, and
 * applies theme colors or gradients to widgets chosen by a flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class ThemeController : MonoBehaviour
{
	public static float colorTweenDuration = 0.25f;

	private static ThemeController _instance;
	/// <summary>
	/// Null until Awake has run on a scene object.
	/// </summary>
	public static ThemeController Instance
	{
		get
		{
			return _instance;
		}
	}

	public List<ThemeData> themes = new List<ThemeData>();

	private ThemeData mCurrentTheme;
	public ThemeData currentTheme
	{
		get
		{
			// Falls back to the first theme, so the themes list must not be empty.
			if (mCurrentTheme == null)
			{
				mCurrentTheme = themes[0];
			}
			return mCurrentTheme;
		}
		set
		{
			if (mCurrentTheme != value)
			{
				mCurrentTheme = value;

				// Fires only on an actual change; setting the same theme again does nothing.
				if (onThemeChanged != null)
				{
					onThemeChanged();
				}
			}
		}
	}

	public delegate void OnThemeChangedNotification();
	public static OnThemeChangedNotification onThemeChanged;

	void Awake()
	{
		_instance = this;
	}

	/// <summary>
	/// Depends on enum order: flags from gradient1 upward are gradients and are applied only to
	/// gradient textures; flags above none and below gradient1 are colors and are tweened; none and
	/// below do nothing.
	/// </summary>
	public void UpdateWidget(UIWidget widget, ThemeUpdateFlag flag)
	{
		if (flag >= ThemeUpdateFlag.gradient1)
		{
			if (widget is UIGradientTexture)
			{
				(widget as UIGradientTexture).gradient = currentTheme.GetGradient(flag);
			}
		}
		else if (flag > ThemeUpdateFlag.none)
		{
			TweenColor tween = TweenColor.Begin(widget.gameObject, colorTweenDuration, currentTheme.GetColor(flag));
			tween.method = UITweener.Method.EaseOut;
		}
	}

	public void SetNextTheme()
	{
		int index = themes.FindIndex(obj => (currentTheme == obj));
		// When the current theme is not in the list, index -1 becomes 0 before Loop.
		currentTheme = themes[(++index).Loop(themes.Count)];
	}
}
