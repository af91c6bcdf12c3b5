/*
 * Drives a scripted board tutorial as a chain of coroutines. Each step sets a localized title and
 * message; waits for board animations, a click, a player move or a tap-and-hold; then starts the
 * next step and sends an analytics event. StartTutorial runs Step2, Step4, Step5 and Step6 in
 * turn, and FinishTutorial then sets TutorialPassed, clears TutorialRepeat and raises the static
 * onPassed. IsTileClickAllowed and IsTileHintAllowed are gates that the wait coroutines open and
 * close. A pool of tween pairs marks movable tiles, and PrefillLineTile decides from upcomingTiles
 * whether a tile, shifted past the board edge, becomes occupied.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialController : MonoBehaviour
{
    public Board board;
    public GameController gameController;

    public UILabel titleLabel;
    public UILabel messageLabel;

    public UILabel greatLabel;

    public TweenScale tapHoldScale;
    public TweenAlpha tapHoldAlpha;

    public AnaliticsEventTrigger tutorialEvent;
    public TweenAlpha skipTutorialBtn;

    public AudioSource bestScoreEffect;

    /// <summary>
    /// mStarted records that Start has run. mStartScheduled marks a StartTutorial call made while
    /// inactive, which Start or the next OnEnable resumes.
    /// </summary>
    private bool mStarted;
    private bool mStartScheduled;
    private Tile curTapTile;

    public delegate void OnPassedNotification();
    /// <summary>
    /// Static, so every instance shares the same subscribers and they stay registered until
    /// removed.
    /// </summary>
    public static OnPassedNotification onPassed;

    /// <summary>
    /// Pool of hint tween pairs for MarkMovableHint; a pair counts as free while its alpha tween is
    /// disabled.
    /// </summary>
    public List<Hints> hints = new List<Hints>();

    [System.Serializable]
    public class Hints
    {
        public TweenScale tScale;
        public TweenAlpha tAlpha;
    }

	/// <summary>
	/// StartTutorial closes the click gate first, even when the start is deferred.
	/// </summary>
	public bool IsTileClickAllowed { get; private set; }
	public bool IsTileHintAllowed { get; private set; }

    /// <summary>
    /// Player start position as (x, y) = (2, 1).
    /// </summary>
    static private int[] startPlayerPosition   = new int[] { 2, 1 };
    /// <summary>
    /// Flat (x, y) pairs made OCCUPIED in Step2. The player start (2, 1) is not listed, so the
    /// player tile is not overwritten.
    /// </summary>
    static public readonly int[] startFieldOccupiedTiles = { 0, 0, 0, 1, 0, 2, 0, 3, 0, 5, 1, 2, 1, 3, 2, 0, 2, 2, 2, 4, 2, 5, 3, 0, 3, 1, 3, 3, 3, 4, 3, 5, 4, 0, 4, 5, 5, 0, 5, 2, 5, 3, 5, 4, 5, 5 };
    /// <summary>
    /// Flat (x, y) pairs checked by IsUpcomingTile; a length that is not even would read past the
    /// end.
    /// </summary>
    static public readonly int[] upcomingTiles = { -1, 2, -1, 4, -1, 5 };

    /// <summary>
    /// On first activation OnEnable runs before Start, so a deferred start is resumed here only
    /// once Start has run; until then Start does it.
    /// </summary>
    void OnEnable()
    {
        greatLabel.gameObject.SetActive(false);
        tapHoldAlpha.gameObject.SetActive(false);

        // Every hint alpha is reset to zero so that no mark from an earlier run stays visible.
        foreach (var hint in hints) { hint.tAlpha.value = 0; }
        if (mStarted && mStartScheduled) StartTutorial();
    }

    void Start ()
    {
        mStarted = true;

        if (titleLabel   != null) titleLabel.enabled   = false;
        if (messageLabel != null) messageLabel.enabled = false;

        if (mStartScheduled) StartTutorial();
    }

    public void StartTutorial()
    {
		IsTileClickAllowed = false;

        // Coroutines cannot be started on an inactive object, so the start is deferred and picked
        // up later.
        if (!NGUITools.GetActive(this))
        {
            mStartScheduled = true;
            return;
        }

        // The run begins at Step2, which spawns the free tiles, the player and the occupied tiles
        // itself.
        gameController.TutorialRepeat = true;
        mStartScheduled = false;
        StartCoroutine(Step2());
    }

    void SetTitle(string text)
    {
        if (titleLabel != null)
        {
            titleLabel.enabled = true;

            // An empty string is shown as it is, which clears the text but leaves the label
            // enabled; anything else is treated as a localization key.
            if (text == string.Empty) titleLabel.text = text;
            else titleLabel.text = Localization.Get(text);
        }
    }

    void SetMessage(string text)
    {
        if (messageLabel != null)
        {
            messageLabel.enabled = true;
            
            if (text == string.Empty) messageLabel.text = text;
            else messageLabel.text = Localization.Get(text);
        }
    }

    /// <summary>
    /// Moves the tile's coordinate just past the board edge on its own half, counting burned lines:
    /// Y for rows, X for columns. The tile becomes OCCUPIED if that position is listed. Example: a
    /// column with width 6, no left burns and tile (1, 4). Since 1 &lt; 6/2 = 3, X becomes 0 - 0 -
    /// 1 = -1, and (-1, 4) is listed, so the tile becomes OCCUPIED and true is returned.
    /// </summary>
    public bool PrefillLineTile(bool row, Tile tile, int inserted)
    {
        int tileX = tile.X, tileY = tile.Y;

        if (row)
        {
            tileY = tile.Y >= board.height / 2 ? board.height + gameController.TopBurnedRows + 1 : 0 - gameController.BottomBurnedRows - 1;
        }
        else
        {
            tileX = tile.X >= board.width / 2 ? board.width + gameController.RightBurnedColumns + 1 : 0 - gameController.LeftBurnedColumns - 1;
        }

        if (IsUpcomingTile(tileX, tileY))
        {
            tile.State = TileState.OCCUPIED;
            return true;
        }
        else return false;
    }

    /// <summary>
    /// Scans the flat pairs linearly and returns true on the first match.
    /// </summary>
    bool IsUpcomingTile(int x, int y)
    {
        for (int i = 0, end = upcomingTiles.Length; i < end; i += 2)
        {
            if (x == upcomingTiles[i] && y == upcomingTiles[i + 1]) return true;
        }
        return false;
    }

    public void MarkMovableHint(Tile tile, bool mark)
    {
        // Unmarking fades out, from alpha 1 to 0, every hint whose position equals the tile's
        // position.
        if (!mark)
        {
            foreach (var hint in hints)
            {
                if (hint.tScale.transform.position == tile.transform.position)
                {
                    hint.tAlpha.from = 1.0f;
                    hint.tAlpha.to = 0.0f;
                    hint.tAlpha.enabled = true;
                    hint.tAlpha.PlayForward();
                }
            }
        }
        else
        {
            // Only MOVABLE tiles are marked, and when no hint is free the mark is dropped.
            if (tile.State != TileState.MOVABLE) return;

            Hints hint = hints.Find(a => !a.tAlpha.enabled);
            if (hint != null)
            {
                hint.tScale.transform.position = tile.transform.position;
                hint.tScale.value = 1.2f * Vector3.one;
                hint.tAlpha.from = 0.0f;
                hint.tAlpha.to = 1f;
                hint.tAlpha.enabled = true;
            }
        }
    }

    IEnumerator Step1()
    {
        SetTitle(string.Empty);
        SetMessage(string.Empty);

        board.SpawnFreeTiles();
        while (board.IsBusy) yield return null;

        Tile tile = board.GetTile(startPlayerPosition[0], startPlayerPosition[1]);
        tile.State = TileState.PLAYER;
        gameController.SetPlayer(tile);

        board.SpawnPlayer();
        while (board.IsBusy) yield return null;

        SetTitle("lbl_tutorialTitleStep1");
        SetMessage("lbl_tutorialMessageStep1");
        yield return StartCoroutine(WaitForClick());
        // StartCoroutine runs the next step up to its first yield before returning, so that step's
        // setup runs before this analytics event is sent.
        StartCoroutine(Step2());

        SendAnaliticsEvent("Tutorial:Step1:Complete");
    }

    IEnumerator Step2()
    {
        SetTitle(string.Empty);
        SetMessage(string.Empty);

        board.SpawnFreeTiles();
        while (board.IsBusy) yield return null;

        Tile tile = board.GetTile(startPlayerPosition[0], startPlayerPosition[1]);
        tile.State = TileState.PLAYER;
        gameController.SetPlayer(tile);

        board.SpawnPlayer();
        while (board.IsBusy) yield return null;

        // Reads the flat pairs two at a time as (x, y).
        for (int i = 0, end = startFieldOccupiedTiles.Length; i < end; i +=2)
            board.GetTile(startFieldOccupiedTiles[i], startFieldOccupiedTiles[i + 1]).State = TileState.OCCUPIED;

        board.SpawnOccupiedTiles();
        while (board.IsBusy) yield return null;

        // The skip button is shown only on a repeat, when TutorialPassed is already true, and its
        // tween is replayed from the start.
        skipTutorialBtn.gameObject.SetActive(GameController.Instance.TutorialPassed);
        skipTutorialBtn.ResetToBeginning();
        skipTutorialBtn.PlayForward();

        SetTitle("lbl_tutorialTitleStep2");
        SetMessage("lbl_tutorialMessageStep2");

        board.MarkMovableTiles(true);

        // Step4 follows directly; it shows its own text without resetting the board.
        yield return StartCoroutine(WaitPlayerMoved());

        StartCoroutine(Step4());

        SendAnaliticsEvent("Tutorial:Step2:Complete");
    }

    IEnumerator Step3()
    {
        board.MarkMovableTiles(false);

        SetTitle("lbl_tutorialTitleStep3");
        SetMessage("lbl_tutorialMessageStep3");
        yield return StartCoroutine(WaitForClick());
        StartCoroutine(Step4());

        SendAnaliticsEvent("Tutorial:Step3:Complete");
    }

    IEnumerator Step4()
    {
        SetTitle("lbl_tutorialTitleStep4");
        SetMessage("lbl_tutorialMessageStep4");

        board.MarkMovableTiles(true);

        yield return StartCoroutine(WaitPlayerMoved());

        StartCoroutine(Step5());

        SendAnaliticsEvent("Tutorial:Step4:Complete");
    }

    IEnumerator Step5()
    {
        SetTitle("lbl_tutorialTitleStep5");
        SetMessage("lbl_tutorialMessageStep5");

        yield return StartCoroutine(WaitForTapAndHold());
        StartCoroutine(Step6());

        SendAnaliticsEvent("Tutorial:Step5:Complete");
    }

    IEnumerator Step6()
    {
        SetTitle("lbl_tutorialTitleStep6");
        SetMessage("lbl_tutorialMessageStep6");

        yield return StartCoroutine(WaitPlayerMoved());

        board.MarkMovableTiles(false);

        SetTitle(string.Empty);
        SetMessage(string.Empty);

        bestScoreEffect.PlayEffect(true);

        greatLabel.text = Localization.Get("lbl_tutorialMessageStep6_Great");
        greatLabel.gameObject.SetActive(true);
        // The label starts at zero scale, and its TweenScale is replayed from the beginning to
        // grow it in.
        greatLabel.transform.localScale = Vector3.zero;

        TweenScale ts = greatLabel.GetComponent<TweenScale>();
        ts.ResetToBeginning();
        ts.enabled = true;

        // FinishTutorial yields before setting TutorialPassed, so on a first run the Step6
        // analytics event below is still sent.
        StartCoroutine(FinishTutorial());

        SendAnaliticsEvent("Tutorial:Step6:Complete");
    }

    IEnumerator FinishTutorial()
    {
        // WaitForSeconds uses scaled time, so the delay stretches when Time.timeScale is below 1.
        yield return new WaitForSeconds(2f);

        greatLabel.gameObject.SetActive(false);

        gameController.TutorialPassed = true;
        gameController.TutorialRepeat = false;

        // TutorialPassed and TutorialRepeat are updated before subscribers are notified.
        if (onPassed != null) onPassed();
    }

    IEnumerator WaitForClick()
    {
        bool click = false;
        // The lambda captures a local flag, so each wait has its own handler. The handler is
        // removed once a click arrives.
        UICamera.VoidDelegate onClick = go => { click = true; };

        UICamera.onClick += onClick;
        while (!click) yield return null;
        UICamera.onClick -= onClick;
    }

    /// <summary>
    /// Returns only after the player has moved to another tile and both the move and the board
    /// animations have finished, so the next step starts on a settled board.
    /// </summary>
    IEnumerator WaitPlayerMoved()
    {
		IsTileClickAllowed = true;
		IsTileHintAllowed = true;
        board.MarkTutorialHint(true);

        Tile tile = gameController.GetPlayer();
        // Compares tile references: the loop ends when GetPlayer returns a different tile.
        while (gameController.GetPlayer() == tile)
        {
            // Once the game controller disallows tile clicks, the hint is hidden and both gates
            // close. This is repeated every frame while that condition holds.
            if (!gameController.IsTileClickAllowed())
            {
                board.MarkTutorialHint(false);
                IsTileClickAllowed = false;
                IsTileHintAllowed = false;
            }

            yield return null;
        }

        while (gameController.IsPlayerMoving || board.IsBusy) yield return null;
    }

    /// <summary>
    /// Repeats a tap-and-hold prompt on one target tile until the player leaves the starting tile.
    /// Each round does the following: shows the hold indicator, waits for the board hint, and opens
    /// clicks while the hint stays visible. It then closes clicks, unmarks movable tiles, stops the
    /// indicator and waits for the game controller to allow hints again.
    /// </summary>
    IEnumerator WaitForTapAndHold()
    {
        Tile tile = gameController.GetPlayer();

        var allAvailable = board.GetAvailableTiles();
        // The first entry of GetAvailableTiles is the target, and every round reuses it.
        Tile available = allAvailable.Count > 0 ? allAvailable[0] : null;

		IsTileHintAllowed = true;
        board.MarkTutorialHint(true);

        do
        {
            StartHoldHint(available, true);
            while (!board.IsHintVisible()) yield return null;

            IsTileClickAllowed = true;
            IsTileHintAllowed = true;
            while (gameController.GetPlayer() == tile && board.IsHintVisible())
            {
                if (!gameController.IsTileClickAllowed()) board.MarkTutorialHint(false);
                // While the target is not pressed, VerifyMovableTile(false) is called on it every
                // frame.
                if(!available.isPress) available.VerifyMovableTile(false);
                yield return null;
            }
            IsTileClickAllowed = false;
            board.MarkMovableTiles(false);
            StartHoldHint(available, false);
            while (!gameController.IsTileHintAllowed()) yield return null;
        } while (gameController.GetPlayer() == tile);
		// The click gate was already closed at the end of the last round.
		IsTileHintAllowed = false;
    }

    /// <summary>
    /// Stopping acts only on the tile the indicator was last started for. Switching both tweens to
    /// Once lets them end instead of looping.
    /// </summary>
    void StartHoldHint(Tile tile, bool start)
    {
        if (!start)
        {
            if (tile == curTapTile)
            {
                tapHoldAlpha.style = UITweener.Style.Once;
                tapHoldScale.style = UITweener.Style.Once;
                if (tapHoldAlpha.gameObject.activeSelf) tapHoldAlpha.gameObject.SetActive(false);
            }
            return;
        }

        // The indicator is activated if needed, moved to the tile and set to loop. curTapTile
        // records the tile for the matching stop.
        if (!tapHoldAlpha.gameObject.activeSelf) tapHoldAlpha.gameObject.SetActive(true);
        tapHoldAlpha.transform.position = tile.transform.position;
        tapHoldAlpha.enabled = true;
        tapHoldScale.enabled = true;
        tapHoldAlpha.style = UITweener.Style.Loop;
        tapHoldScale.style = UITweener.Style.Loop;
        curTapTile = tile;
    }

    void SendAnaliticsEvent(string eventName)
    {
        // Events are sent only before the tutorial is passed, so repeats send nothing. The shared
        // trigger's eventName is overwritten on every call.
        if (tutorialEvent != null && !string.IsNullOrEmpty(eventName) && !gameController.TutorialPassed)
        {
            tutorialEvent.eventName = eventName;
            tutorialEvent.TriggerEvent();
        }
    }

    /// <summary>
    /// Stops every step and wait coroutine and ends the repeat; a pending WaitForClick handler
    /// stays on UICamera.onClick.
    /// </summary>
    public void ClearGame()
    {
        // This also ends a pending FinishTutorial delay; in that case TutorialPassed and onPassed
        // are left untouched.
        StopAllCoroutines();
        gameController.StopTimer();
        gameController.TutorialRepeat = false;
    }
}
