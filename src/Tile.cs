/*
 * Runs one cell of the game board. The tile shows one sprite layer for its state, reacts to global
 * UI press and drag events to show move hints and arrows, and plays the burn animations. It also
 * moves tiles and passes the player between them. Every enabled tile receives every UICamera
 * event, so each handler first checks which GameObject was touched. Static delegates report
 * clicks, burns, removals and finished player moves to other code. The move methods set IsMoving
 * and, when the player is carried, destMove, which OnTweenFinished reads to give back the PLAYER
 * state once the slide ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class Tile : MonoBehaviour {

	public TweenScale occupiedScale;
	public TweenScale playerScale;
	public float burnDuration1 = 0.2f;
	public float burnDuration2 = 0.1f;
	public float moveDuration = 0.4f;
	public UISprite freeCellSprite;
	public UISprite movableCellSprite;
	public UISprite occupiedCellSprite;
	public UISprite playerCellSprite;
	public UnityEngine.GameObject arrowsRoot;
	
	public List<UISprite> arrowList = new List<UISprite>();
	
	//static
	public delegate void OnTileClick( Tile tile );
	/// <summary>
	/// Shared by all tiles; Click invokes it with the released tile when a release over that tile
	/// is allowed.
	/// </summary>
	public static OnTileClick onClickCallback;
	public delegate void TileBurned( Tile tile );
	
	/// <summary>
	/// Raised by OnBurned2 at the end of a normal burn; TileRemovedCallback is raised instead by
	/// OnSavemeBurned2.
	/// </summary>
	public static TileBurned TileBurnedCallback;
	public static TileBurned TileRemovedCallback;

	public delegate void OnPlayerMovedNotification( Tile tile );
	/// <summary>
	/// Raised with the destination tile when its player scale tween finishes in TelePortPlayer.
	/// </summary>
	public static OnPlayerMovedNotification onPlayerMoved;

	//private
	private Color startColor;
	/// <summary>
	/// Set true by every press or release event and cleared when DelayHint starts, so any later
	/// touch event cancels the pending hint.
	/// </summary>
	private bool press;
	/// <summary>
	/// Non-null only while a move carries the player onto this tile; OnTweenFinished uses it to
	/// restore PLAYER.
	/// </summary>
	private Tile destMove;
	public bool isPress;
	private TweenScale tweenScale;
	private TweenRotation tweanRotation;
	/// <summary>
	/// Target of PlayerMove, kept until the fade-out finishes and TelePortPlayer reads it.
	/// </summary>
	private Tile dest;

	//public
	public int X { get; set; }
	public int Y { get; set; }

	public bool IsBurning { get; private set; }

	public bool IsColoring { get; private set; }

	[SerializeField]
	private TileState tileState = TileState.FREE;
	
	/// <summary>
	/// Every assignment calls VarifyView, so the active sprites always follow the state.
	/// </summary>
	public TileState State {
		get { return tileState; }
		set {
			tileState = value;
			VarifyView ();
		}
	}

	public bool IsMoving { get; set; }
	
	public bool IsEmpty {
		get { return State == TileState.FREE || State == TileState.MOVABLE; }
	}
	
	/// <summary>
	/// A fully opaque arrow counts as a visible hint; arrows still fading in or out do not.
	/// </summary>
	public bool IsHintVisible {
		get {
			foreach ( var arrow in arrowList ) {
				if ( arrow.isVisible && arrow.alpha == 1f ) {
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// The movable sprite stays active but transparent, so hints only tween its alpha. The handlers
	/// are removed again in OnDisable so disabled tiles ignore input.
	/// </summary>
	void OnEnable() {
		movableCellSprite.gameObject.SetActive (true);
		movableCellSprite.alpha = 0f;
		UICamera.onPress += Click;
		UICamera.onDragEnd += FinishDrag;
		UICamera.onDrag += onDragTile;
	}

	void OnDisable() {
		UICamera.onPress -= Click;
		UICamera.onDragEnd -= FinishDrag;
		UICamera.onDrag -= onDragTile;
	}

	/// <summary>
	/// Does nothing when the player tile or a tile that can't be reached is dragged, when the
	/// player is moving, or when hints are off. Otherwise the tile under the current touch hides
	/// arrows and shows the next-move hints from itself.
	/// </summary>
	public void onDragTile( GameObject go, Vector2 delta ) {
		Tile t = go.GetComponent<Tile>();
		if ( t == null ) {
			return;
		}
		if ( t != this && !GameController.Instance.CanMoveTo(t) ) {
			return;
		}
		if ( GameController.Instance.GetPlayer() != null && GameController.Instance.GetPlayer() == this ) {
			return;
		}
		if ( GameController.Instance.IsPlayerMoving ) {
			return;
		}
		if ( GameController.Instance.IsTileHintAllowed() == false ) {
			return;
		}
		if ( UICamera.currentTouch.current == gameObject ) {
			var tile = this;
			if ( tile == null || !GameController.Instance.CanMoveTo(tile) ) {
				Board.Instance.RemarkMovableTiles();
				return;
			}
			tile.ShowArrow (false);
			t.ShowArrow (false);
			Board.Instance.MarkMovableTiles (false);
			Board.Instance.MarkNextMovehintTiles (tile, true);
		}

	}

	/// <summary>
	/// When a drag ends on this tile, hides its arrows and shows the normal movable marking again.
	/// </summary>
	void FinishDrag( GameObject obj ) {
		if ( obj != gameObject ) {
			return;
		}
		if ( GameController.Instance.GetPlayer() != null && GameController.Instance.GetPlayer() == this ) {
			return;
		}
		if ( GameController.Instance.IsPlayerMoving ) {
			return;
		}
		if ( GameController.Instance.IsTileHintAllowed() == false ) {
			return;
		}
		if ( UICamera.currentTouch.current == gameObject ) {
			ShowArrow (false);
			Board.Instance.RemarkMovableTiles ();
			Board.Instance.MarkMovableTiles (true);
		}
	}

	/// <summary>
	/// A press on a reachable tile starts the delayed hint and returns. On release, if clicks are
	/// allowed, onClickCallback fires for the tile under the touch. The tile that got the event
	/// then hides all arrows and, if the board is idle, marks the movable tiles again.
	/// </summary>
	void Click( GameObject go, bool state ) {
		GameController gameController = GameController.Instance;
		
		press = true;
		isPress = state;

		Tile t = go.GetComponent<Tile>();
		if ( t == null && !gameController.CanMoveTo(t) ) {
			return;
		}
		if ( gameController.IsTileHintAllowed() == false ) {
			return;
		}
		if ( state && UICamera.currentTouch.current == gameObject ) {
			if ( gameController.CanMoveTo(this) ) {
				StartCoroutine(DelayHint());
			}
			return;
		}
		if ( !gameController.IsTileClickAllowed() ) {
			return;
		}	
		if ( state == false && UICamera.currentTouch.current == gameObject && onClickCallback != null ) {
			onClickCallback( this );
		}
		if ( go != gameObject ) {
			return;
		}
		Board.Instance.ShowArrows ( false );
		if ( !Board.Instance.IsBusy ) {
			Board.Instance.RemarkMovableTiles();
		}
	}
	
	/// <summary>
	/// StartCoroutine runs this at once up to the wait, so press is false while waiting. For
	/// example, a release 0.1s into a longer pressTileHintTime sets press true again in Click, and
	/// no hint is shown.
	/// </summary>
	IEnumerator DelayHint() {
		press = false;
		yield return new WaitForSeconds(GameSettings.Instance.pressTileHintTime);
		if ( !press ) {
			var tile = this;
			if ( tile == null || !GameController.Instance.CanMoveTo(tile) ) {
				Board.Instance.MarkMovableTiles(false);
				yield break;
			}

			Board.Instance.MarkMovableTiles (false);
			Board.Instance.MarkNextMovehintTiles( tile, true );
		}
	}
	
	/// <summary>
	/// Off the player tile and while the board is idle, hides arrows first. Then, unless the player
	/// is moving, reachable tiles fade the movable sprite in, and other tiles dim it and show the
	/// free sprite at 0.4.
	/// </summary>
	public void VerifyMovableTile( bool showHint ) {
		if (GameController.Instance.GetPlayer() != null && GameController.Instance.GetPlayer () != this && !Board.Instance.IsBusy) {
			ShowArrow ( false );
		}
		
		if ( GameController.Instance.IsPlayerMoving ) {
			return;
		}
		if ( GameController.Instance.GetPlayer() != null && GameController.Instance.CanMoveTo( this ) ) {
			TweenAlpha.Begin( movableCellSprite.gameObject, 0.2f, 1f );
			TweenAlpha.Begin( freeCellSprite.gameObject, 0.2f, 0f );
		}
		else {
			TweenAlpha.Begin( movableCellSprite.gameObject, 0.2f, 0 );
			TweenAlpha.Begin( freeCellSprite.gameObject, 0.2f, 0.4f );
		}		
	}

	/// <summary>
	/// There are three cases. A tile reachable from `from` (not the player) is highlighted and gets
	/// an arrow on `from`. Any other tile is dimmed. `from` itself shows its movable sprite at 0.4.
	/// </summary>
	public void HintNextMovable( Tile from, bool hint, bool showArrow = false ) {
		if ( from == null ) {
			return;
		}
		if ( GameController.Instance.CanMoveFromTo(from, this) && GameController.Instance.GetPlayer() != this ) {	
			TweenAlpha.Begin( movableCellSprite.gameObject, 0.2f, 1f );
			TweenAlpha.Begin( freeCellSprite.gameObject, 0.2f, 0f );
			ShowArrowFrom ( from, true );
		}
		else if ( this != from ) {
			TweenAlpha.Begin( movableCellSprite.gameObject, 0.2f, 0f );
			TweenAlpha.Begin( freeCellSprite.gameObject, 0.2f, 0.4f );
		}
		else {
			TweenAlpha.Begin( movableCellSprite.gameObject, 0.2f, 0.4f );
			TweenAlpha.Begin( freeCellSprite.gameObject, 0.2f, 0f );
		}
	}

	public void MarkMovableTile( bool mark ) {
		TweenAlpha.Begin( movableCellSprite.gameObject, 0.2f, mark ? 1f : 0f );
		TweenAlpha.Begin( freeCellSprite.gameObject, 0.2f, mark ? 0f: 0.4f );
	}
	
	/// <summary>
	/// FREE and MOVABLE share the free sprite, OCCUPIED shows the occupied sprite and PLAYER the
	/// player sprite.
	/// </summary>
	void VarifyView() {
		freeCellSprite.gameObject.SetActive( tileState == TileState.FREE 
		                                    || tileState == TileState.MOVABLE );
		occupiedCellSprite.gameObject.SetActive( tileState == TileState.OCCUPIED );
		playerScale.gameObject.SetActive(tileState == TileState.PLAYER);
	}
	
	/// <summary>
	/// The arrow is found by name on `from`'s list: for this tile at (3,2) and `from` at (2,2) the
	/// name is "A(1;0)".
	/// </summary>
	void ShowArrowFrom( Tile from, bool show ) {
		int deltaX = X - from.X;
		int deltaY = Y - from.Y;

		string arrowName = string.Format("A({0};{1})", deltaX, deltaY);
		foreach( var arrow in from.arrowList ) {
			if ( arrow.gameObject.name == arrowName ) {
				TweenAlpha t = TweenAlpha.Begin( arrow.gameObject, 0.3f, show ? 1f : 0f );
				t.method = UITweener.Method.EaseOut;
			}
		}
	}

	public void ShowArrow( bool show ) {
		foreach( var arrow in arrowList ) {
			TweenAlpha t = TweenAlpha.Begin( arrow.gameObject, 0.3f, show ? 1f : 0f );
			t.method = UITweener.Method.EaseOut;
		}
	}
	
	/// <summary>
	/// The flags are set at once so the board can see this tile as coloring before the delay ends.
	/// </summary>
	public void Burn (float delay)
	{
		IsBurning = true;
		IsColoring = true;
		
		StartCoroutine( StartBurn (delay) );
	}
	
	/// <summary>
	/// After the delay the tile changes color, then waits until no board tile is still coloring, so
	/// shrinking starts together. A tile the player stands on is not burned.
	/// </summary>
	IEnumerator StartBurn(float delay) {
		yield return new WaitForSeconds(delay);
		
		IsColoring = false;
		if ( State != TileState.PLAYER ) {
			occupiedCellSprite.color = ThemeController.Instance.currentTheme.color2;
		
			while ( Board.Instance.HasColoringTiles() ) {
				yield return null;
			}
			StartScaleBurn ();
		}
		else {
			IsBurning = false;
		}
	}

	/// <summary>
	/// First burn phase: rotates 0 to -45 degrees and scales 1 to 0.4 over burnDuration1. Tween
	/// components are reused or added, and the rotation's one-shot finish handler chains to
	/// OnBurned1.
	/// </summary>
	public void StartScaleBurn() {
		occupiedCellSprite.color = ThemeController.Instance.currentTheme.color2;
		
		if ( this.tweanRotation == null ) {
			this.tweanRotation = gameObject.GetComponent<TweenRotation>();
		}
		if ( this.tweanRotation == null ) {
			this.tweanRotation = gameObject.AddComponent<TweenRotation>();
		}
		tweanRotation.enabled = false;
		tweanRotation.from = Vector3.zero;
		tweanRotation.to = new Vector3 (0, 0, -45);
		tweanRotation.duration = burnDuration1;
		tweanRotation.ResetToBeginning ();
		tweanRotation.enabled = true;
		if ( tweenScale == null ) {
			tweenScale = gameObject.GetComponent<TweenScale>();
		}
		if ( tweenScale == null ) {
			tweenScale = gameObject.AddComponent<TweenScale>();
		}
		if ( tweenScale != null  ) {
			tweenScale.enabled = false;
			tweenScale.from = Vector3.one;
			tweenScale.to = Vector3.one * 0.4f;
			tweenScale.duration = burnDuration1;
			tweenScale.ResetToBeginning();
			tweenScale.enabled = true;
		}
		else {
			tweenScale = TweenScale.Begin ( gameObject, burnDuration1, Vector3.one * 0.4f);
		}
		EventDelegate.Add( tweanRotation.onFinished, OnBurned1, true );
	}
	
	/// <summary>
	/// Second phase: scales 0.4 to 0 and rotates -45 to -90 over burnDuration2, then OnBurned2 runs
	/// once the scale finishes.
	/// </summary>
	void OnBurned1() {
		if ( tweenScale != null ) {
			tweenScale.enabled = false;
			tweenScale.from = Vector3.one * 0.4f;
			tweenScale.to = Vector3.zero;
			tweenScale.duration = burnDuration2;
			tweenScale.ResetToBeginning();
			tweenScale.enabled = true;
		}
		else {
			tweenScale = TweenScale.Begin ( gameObject, burnDuration2, Vector3.zero);
		}
		if ( tweanRotation != null ) {
			tweanRotation.enabled = false;
			tweanRotation.from = new Vector3 (0, 0, -45);
			tweanRotation.to = new Vector3 (0, 0, -90);
			tweanRotation.duration = burnDuration2;
			tweanRotation.ResetToBeginning ();
			tweanRotation.enabled = true;
		}
		else {
			TweenRotation.Begin ( gameObject, burnDuration2, Quaternion.identity );
		}
		EventDelegate.Add ( tweenScale.onFinished, OnBurned2, true );
	}
	
	/// <summary>
	/// The tile becomes FREE unless the player is on it, then TileBurnedCallback fires.
	/// </summary>
	void OnBurned2() {
		IsBurning = false;
		if ( State != TileState.PLAYER ) {
			State = TileState.FREE;
		}
		
		if (TileBurnedCallback != null) {
			TileBurnedCallback(this);
		}
	}
	
	/// <summary>
	/// Unlike Burn, this animates the occupiedScale child and not the tile root.
	/// </summary>
	public void StartSavemeBurn() {
		IsBurning = true;
		occupiedCellSprite.color = ThemeController.Instance.currentTheme.color2;
		StartCoroutine(StartSaveMeBurnWithDelay(0.3f));
	}

	/// <summary>
	/// Waits one frame and then the delay. The rotation runs over burnDuration1 while the scale to
	/// zero takes the sum, which is 0.3s with the defaults 0.2 and 0.1.
	/// </summary>
	IEnumerator StartSaveMeBurnWithDelay(float delay) {
		yield return null;
		yield return new WaitForSeconds(delay);
		
		freeCellSprite.gameObject.SetActive (true);
		var tr = TweenRotation.Begin ( occupiedScale.gameObject, burnDuration1, Quaternion.identity );
		tr.delay = 0;
		tr.from = Vector3.zero;
		tr.to = new Vector3(0,0,-45);
		
		var ts = TweenScale.Begin ( occupiedScale.gameObject, burnDuration1 + burnDuration2, Vector3.zero);
		ts.delay = 0;
		EventDelegate d = new EventDelegate ( OnSavemeBurned2 );
		d.oneShot = true;
		ts.SetOnFinished ( d );
	}
	
	/// <summary>
	/// Resets the child's scale, rotation and tween range so it appears at full size next time,
	/// frees the tile and fires TileRemovedCallback.
	/// </summary>
	void OnSavemeBurned2() {
		occupiedScale.transform.localScale = Vector3.one;
		occupiedScale.from = Vector3.zero;
		occupiedScale.to = Vector3.one;
		occupiedScale.transform.localRotation = Quaternion.identity;

		IsBurning = false;
		if ( State != TileState.PLAYER ) {
			State = TileState.FREE;
		}
		
		if (TileRemovedCallback != null) {
			TileRemovedCallback(this);
		}
	}

	/// <summary>
	/// Works only on the PLAYER tile. It fades the player sprite out over 0.2s, and TelePortPlayer
	/// runs when the fade finishes. The occupied child is shown at full scale because this tile
	/// becomes OCCUPIED.
	/// </summary>
	public void PlayerMove( Tile tile ) {
		if ( State != TileState.PLAYER ) {
			return;
		}
		var t = TweenAlpha.Begin( playerScale.gameObject, 0.2f, 0f );
		EventDelegate d = new EventDelegate( TelePortPlayer );
		d.oneShot = true;
		dest = tile;
		t.SetOnFinished( d ); 
		t.PlayForward();
		
		occupiedScale.enabled = false;
		occupiedScale.gameObject.SetActive(true);
		occupiedScale.transform.localScale = Vector3.one;
	}
	
	/// <summary>
	/// This tile turns OCCUPIED and dest turns PLAYER, which activates its player sprite. Then
	/// dest's scale tween replays and reports the move when it finishes.
	/// </summary>
	void TelePortPlayer() {
		playerScale.transform.localScale = Vector3.one;
		State = TileState.OCCUPIED;
		dest.State = TileState.PLAYER;
		TweenScale t = dest.playerScale;
		t.delay = 0f;
		t.ResetToBeginning();
		t.enabled = true;
		t.SetOnFinished( delegate {
			if ( onPlayerMoved != null ) {
				onPlayerMoved( dest );
			}
		});
		t.PlayForward();
	}
	
	/// <summary>
	/// The tile slides to the destination and takes its coordinates. If the destination holds the
	/// player, a clone stands in at its position, the destination is freed and destMove makes this
	/// tile PLAYER when the slide ends.
	/// </summary>
	public void Move( Tile destination ) {
		IsMoving = true;
		X = destination.X;
		Y = destination.Y;
		name = string.Format("Tile ({0},{1})", X, Y );
		if ( destination.State == TileState.PLAYER ) {
			destMove = destination;
			Board.Instance.ShowPlayerClone( destination.transform.position );
			destination.State = TileState.FREE;
			GameController.Instance.SetPlayer( this );
		}

		var t = TweenPosition.Begin ( gameObject, moveDuration, destination.transform.position, true );
		t.method = UITweener.Method.EaseOut;
		EventDelegate.Add( t.onFinished, OnTweenFinished, true );
	}

	/// <summary>
	/// The tile is placed at dest+offset and slides to dest in local space. A player tile is FREE
	/// during the slide and is given PLAYER again by OnTweenFinished.
	/// </summary>
	public void MoveTileFromTo( Vector3 dest, Vector3 offset, int xAxes, int yAxis ) {
		IsMoving = true;
		if ( State == TileState.PLAYER ) {
			destMove = this;
			Board.Instance.ShowPlayerClone( transform.position );
			State = TileState.FREE;
			GameController.Instance.SetPlayer( this );
		}
		var rotation = gameObject.GetComponent<TweenRotation>();
		if ( rotation != null ) {
			rotation.enabled = false;
		}
		this.transform.localRotation = Quaternion.identity;
		if ( tweenScale != null ) {
			tweenScale.enabled = false;
		}
		this.transform.localPosition = dest + offset;
		var t = TweenPosition.Begin ( gameObject, moveDuration, dest, false );
		if ( tweenScale != null ) {
			tweenScale.enabled = false;
			tweenScale.from = Vector3.zero;
			tweenScale.to = Vector3.zero;
			tweenScale.ResetToBeginning();
		}
		// An offset with x 0 is a column shift and one with y 0 is a row shift; the other tiles in
		// that line decide whether this tile stays hidden.
		if ( offset.x == 0 ) { //collumn
			this.transform.localScale = CheckLocalScale ( false );
		}
		else if ( offset.y == 0 ) { //row
			this.transform.localScale = CheckLocalScale ( true );
		}
		else {
			Debug.LogError ("Error scale ==1");
			this.transform.localScale = Vector3.one;
		}
		X = xAxes;
		Y = yAxis;
		name = string.Format("Tile ({0},{1})", X, Y );
		t.method = UITweener.Method.EaseOut;
		EventDelegate.Add ( t.onFinished, OnTweenFinished, true );
	}

	//collumn = false
	Vector3 CheckLocalScale( bool row ){
		// Counts the other tiles in the row or column whose scale is below 0.2. If all of them are
		// shrunk, this tile also comes in at zero scale. With width 5 and four shrunk neighbours,
		// for example, it returns Vector3.zero.
		if ( row ) {
			var rowT = Board.Instance.GetRowTiles( this );
			int notFreeCount = 0;
			for ( int i = 0; i < rowT.Count; ++i ) {
				if ( rowT[i] != this ) {
					if ( rowT[i].transform.localScale.x < 0.2f ) {
						notFreeCount++;
					}
				}
			}
			if ( notFreeCount >= Board.Instance.width - 1 ) {
				return Vector3.zero;
			}
			return Vector3.one;
		}
		var colT = Board.Instance.GetColumnTiles( this );
		int notFreeC = 0;
		for ( int i = 0; i < colT.Count; ++i ) {
			if ( colT[i] != this ) {
				if ( colT[i].transform.localScale.y < 0.2f ) {
					notFreeC++;
				}
			}
		}
		if ( notFreeC >= Board.Instance.height - 1 ) {
			return Vector3.zero;
		}
		return Vector3.one;

	}
	
	/// <summary>
	/// Moves the clone off screen to (2000,2000) and gives back the player state the move took
	/// away.
	/// </summary>
	void OnTweenFinished() {
		if ( destMove != null ) {
			Board.Instance.ShowPlayerClone( new Vector3(2000, 2000, 0) ) ;
			this.playerScale.transform.localScale = Vector3.one;
			State = TileState.PLAYER;
			playerScale.enabled = false;
			destMove = null;
		}
		IsMoving = false;
	}
	
	public override string ToString () {
		return string.Format("Tile ({0},{1})", X, Y );
	}
}
