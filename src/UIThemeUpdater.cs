/*
 * Keeps a widget in line with the active theme: it listens for theme changes while enabled, and it
 * applies the chosen property at Start and on every later enable.
 */
using UnityEngine;

[RequireComponent( typeof(UIWidget) )]
public class UIThemeUpdater : MonoBehaviour {
	public ThemeUpdateFlag updateProperty;

	bool mStarted = false;
	UIWidget mWidget;

	void OnEnable() {
		ThemeController.onThemeChanged += OnThemeChanged;

		if ( mStarted ) {
			UpdateWidget();
		}
	}

	void OnDisable() {
		ThemeController.onThemeChanged -= OnThemeChanged;
	}

	void Start() {
		mStarted = true;
		UpdateWidget();
	}

	void UpdateWidget() {
		// Skipped when the flag is None or when this object is inactive.
		if ( updateProperty == ThemeUpdateFlag.None ) {
			return;
		}

		if ( !NGUITools.GetActive( this ) ) {
			return;
		}

		if ( mWidget == null ) {
			mWidget = GetComponent<UIWidget>();
		}

		ThemeController.Instance.UpdateWidget( mWidget, updateProperty );
	}

	void OnThemeChanged() {
		UpdateWidget();
	}
}
