/*
 * Switches which child view object is shown, one at a time, with an optional alpha fade. Every
 * ShowView overload ends in the four-argument one. That method starts the show and hide steps,
 * records previousView, currentView and the BaseView back link, then calls OnViewChanged.
 * IsViewChanging is set while a fade runs and is cleared only when the show step finishes, so a
 * ShowView call made in the meantime is dropped. SetSubviews can tell a nested manager which
 * subview to open the next time it is enabled.
 */
using System;
using UnityEngine;

public class BaseViewManager : MonoBehaviour {
	private static float viewFadeDuration = 0.2f;

	public  GameObject previousView      { get; private set; }
	public  GameObject currentView       { get; private set; }
	public  bool       IsViewChanging    { get; private set; }
	public  GameObject defaultView;
	protected bool     mStarted;
	/// <summary>
	/// Subview chosen by SetSubviews; OnEnable shows it once instead of defaultView, then clears
	/// it.
	/// </summary>
	private GameObject _tmpDefaultView;

	protected virtual void Start() {
		mStarted = true;

		DisableViews();

		ShowView( defaultView, false );
	}

	protected virtual void OnEnable() {
		previousView = null;
		currentView  = null;

		if ( mStarted ) {
			DisableViews();
			ShowView( ( _tmpDefaultView == null ) ? defaultView : _tmpDefaultView, false );
			_tmpDefaultView = null;
		}
	}

	protected virtual void OnDisable() {
		DisableViews();
		// A fade cut short never finishes, so the next ShowView must not wait for it.
		IsViewChanging = false;

		previousView = null;
		currentView  = null;
	}

	protected virtual GameObject GetSubView( Enum subView ) {
		return null;
	}

	/// <summary>
	/// Walks down nested managers, with each level taking the entry at its index as its pending
	/// default view. Example: ShowView(menu, A, B) makes menu's manager open its subview for A; if
	/// that subview has a manager, it opens its own subview for B.
	/// </summary>
	private void SetSubviews( BaseViewManager view, Enum[] subviews, int index ) {
		if ( view == null || subviews == null || subviews.Length < index + 1 ) {
			return;
		}

		GameObject newView = view.GetSubView( subviews[index] );

		if ( newView == null ) {
			return;
		}

		view._tmpDefaultView = newView;

		var subViewMngr = newView.GetComponent<BaseViewManager>();

		if ( subViewMngr != null ) {
			subViewMngr.SetSubviews( subViewMngr, subviews, index + 1 );
		}
	}

	protected virtual void DisableViews() {
		HideView( currentView );
	}

	public void ShowView( GameObject viewObject ) {
		ShowView( viewObject, true );
	}

	public void ShowView( GameObject viewObject, params Enum[] subviews ) {
		SetSubviews( viewObject.GetComponent<BaseViewManager>(), subviews, 0 );

		ShowView( viewObject, true );
	}

	public void ShowView( GameObject viewObject, bool fadeView ) {
		ShowView( viewObject, fadeView, true );
	}

	public void ShowView( GameObject viewObject, bool fadeView, bool hidePrevious ) {
		// Dropped, not queued, while a fade is running.
		if ( IsViewChanging ) {
			return;
		}

		if ( viewObject == null || viewObject == currentView ) {
			return;
		}

		if ( fadeView ) {
			IsViewChanging = true;

			_ShowGameObjectTween( viewObject );

			if ( currentView != null && hidePrevious ) {
				_HideGameObjectTween( currentView );
			}
		} else {
			IsViewChanging = false;

			_OnShowViewFinished( viewObject );

			if ( currentView != null && hidePrevious ) {
				_OnHideViewFinished( currentView );
			}
		}

		BaseView prevView = null;

		if ( currentView != null ) {
			prevView = currentView.GetComponent<BaseView>();
		}

		BaseView currView = viewObject.GetComponent<BaseView>();

		// Links the new view back to the old one, unless the old view already links back to the
		// new one, so going back does not point the two views at each other.
		if ( currView != null && prevView != null && prevView.prev != viewObject ) {
			currView.prev = currentView;
		}

		previousView = currentView;
		currentView  = viewObject;

		OnViewChanged();
	}

	private void _OnHideViewFinished( UITweener tween ) {
		_OnHideViewFinished( tween.gameObject );
	}

	private void _OnHideViewFinished( GameObject viewObject ) {
		var panel = viewObject.GetComponent<UIPanel>();

		panel.alpha = 0f;

		var alpha = viewObject.GetComponent<TweenAlpha>();

		if ( alpha != null ) {
			alpha.enabled = false;
		}

		viewObject.SetActive( false );

		if ( viewObject != null ) {
			var viewCtrl = viewObject.GetComponent<BaseView>();

			if ( viewCtrl != null ) {
				viewCtrl.OnBecameInvisible();
			}
		}
	}

	private void _HideGameObjectTween( GameObject obj ) {
		if ( !obj.activeInHierarchy ) {
			return;
		}

		// An inactive view needs no fade. If the tween is already disabled after Begin, the hide
		// finishes at once; otherwise it runs once from the tween's onFinished.
		var tweenAlpha = TweenAlpha.Begin( obj, viewFadeDuration, 0f );
		tweenAlpha.method = UITweener.Method.EaseOut;

		if ( tweenAlpha.enabled ) {
			EventDelegate.Add( tweenAlpha.onFinished, () => _OnHideViewFinished( tweenAlpha ), true );
		} else {
			_OnHideViewFinished( tweenAlpha );
		}
	}

	public void HideObject( GameObject obj ) {
		_HideGameObjectTween( obj );
	}

	private void _OnShowViewFinished( UITweener tween ) {
		_OnShowViewFinished( tween.gameObject );
	}

	protected virtual void _OnShowViewFinished( GameObject viewObject ) {
		var alpha = viewObject.GetComponent<TweenAlpha>();

		if ( alpha != null ) {
			alpha.value = 1f;
		}

		viewObject.SetActive( true );

		// Only the show step clears the flag, so a fade counts as done when the new view is fully
		// shown.
		IsViewChanging = false;

		if ( viewObject != null ) {
			var viewCtrl = viewObject.GetComponent<BaseView>();

			if ( viewCtrl != null ) {
				viewCtrl.OnBecameVisible();
			}
		}
	}

	private void _ShowGameObjectTween( GameObject obj ) {
		obj.SetActive( true );

		var panel = obj.GetComponent<UIPanel>();

		panel.alpha = 0.01f;

		var tweenAlpha = TweenAlpha.Begin( obj, viewFadeDuration, 1f );
		tweenAlpha.method = UITweener.Method.EaseIn;

		if ( tweenAlpha.enabled ) {
			EventDelegate.Add( tweenAlpha.onFinished, () => _OnShowViewFinished( tweenAlpha ), true );
		} else {
			_OnShowViewFinished( tweenAlpha );
		}
	}

	protected void HideView( GameObject viewObject ) {
		if ( viewObject != null ) {
			viewObject.SetActive( false );
		}

		// Besides deactivating the view, puts previousView back as currentView.
		currentView = previousView;
	}

	protected virtual void OnViewChanged() {
	}
}
