/// <summary>
/// Button scale effect that ignores press and hover on a pause button once the game has finished.
/// </summary>
public class UIPauseButtonScale : UIButtonScale {
	public bool isPauseButton;

	void OnPress( bool isPressed ) {
		if ( isPauseButton && GameController.Instance.GameWasFinished ) {
			return;
		}

		base.OnPress( isPressed );
	}

	void OnHover( bool isOver ) {
		if ( isPauseButton && GameController.Instance.GameWasFinished ) {
			return;
		}

		base.OnHover( isOver );
	}
}
