/*
 * Runs one round of a knight-move tile game as a scene-wide singleton. It sizes the board for the
 * mode, turns tile clicks into L-shaped player moves, burns full rows and columns, and tracks
 * score, moves, time left and the best score per mode. A move flows from OnTileClick to the tile
 * animation, then into PlayerMoved and CheckCanBurnLine. Burn callbacks from Board re-enter
 * through LineBurned. When the player is blocked or time runs out, OpenSaveMe waits, then shows
 * the save-me popup, the rate-us check or GameOver. The round is saved on pause, quit or exit and
 * reloaded during Initialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class GameController : MonoBehaviour
{
    public delegate void OnTimeLeftChangedNotification();

    public delegate void OnLinesBurnedChangedNotification();

    public delegate void OnAdsRemovedChangedNotification();

    public delegate void OnMovesMadeChangedNotification();

    public delegate void OnScoreChanged();

    public delegate void OnGameInitializedNotification();

    public delegate void OnMessageShowNotification(string message);

    public delegate void OnGamePause(bool pause);

    /// <summary>
    /// Tutorial rounds never change Score and are never stored or loaded.
    /// </summary>
    public enum GameMode
    {
        Endless,
        Timed,
        Tutorial,
    }

    #region Static properties

    /// <summary>
    /// Assigned in Awake, so Instance is null until this component has awoken; a second instance
    /// would replace the first.
    /// </summary>
    private static GameController _instance;

    public static GameController Instance
    {
        get { return _instance; }
    }

    #endregion

    #region Inspector props

    public Board board;
    public GameObject hudHeader;

    public GameObject hudTutorial;

    public GameObject timeLabel;

    public AudioSource wrongTileEffect;
    public AudioSource playerMoveEffect;
    public AudioSource saveMeUsed;
    public AnaliticsEventTrigger gameEvent;
    public float gameOverDelay = 2.0f;
    #endregion

    /// <summary>
    /// The tile the player stands on; null means no player is placed yet, and then CanMoveTo
    /// accepts any free tile.
    /// </summary>
    private Tile currTile;
    private Tile lastTile;
    /// <summary>
    /// Doubles as a pause flag: while true, the timed countdown stops, clicks are ignored outside
    /// the tutorial, and burn checks are skipped (Endless, or Timed with time still left).
    /// </summary>
    private bool gameWasFinished;
    private GameMode _gameMode;

    /// <summary>
    /// Every assignment also copies the mode name into the analytics parameters.
    /// </summary>
    private GameMode gameMode
    {
        get { return _gameMode; }

        set
        {
            _gameMode = value;
            GameAnaliticsParametrProcessor.gameMode = value.ToString();
        }
    }

    public bool GameWasFinished
    {
        get { return gameWasFinished; }
    }

    #region Tutorial

    private TutorialController tutorialController;

    #endregion

    /// <summary>
    /// How many times save-me was offered this round; reset in Initialize, and WaitAfterBlocked
    /// only offers it while the value is zero.
    /// </summary>
    private int saveMeTimes;

    #region Other layer fields

    #region UI callbacks

    public OnTimeLeftChangedNotification onTimeLeftChanged;
    public OnLinesBurnedChangedNotification onLinesBurnedChanged;
    public OnMovesMadeChangedNotification onMovesMadeChanged;
    public OnAdsRemovedChangedNotification onAdsRemovedChanged;
    public OnGameInitializedNotification onGameInitialized;
    public OnScoreChanged onScoreChanged;
    public OnGamePause onGamePause;

    #endregion

    #region Protected data

    public Tile LastTile
    {
        get { return lastTile; }
    }

    public bool IsPlayerMoving { get; private set; }

    private int _movesMade;

    /// <summary>
    /// Listeners are notified only when the value actually changes.
    /// </summary>
    public int MovesMade
    {
        get { return _movesMade; }
        private set
        {
            if (value != _movesMade)
            {
                _movesMade = value;
                if (onMovesMadeChanged != null) onMovesMadeChanged();
            }
        }
    }

    private float _timeLeft;

    public float TimeLeft
    {
        get { return _timeLeft; }
        private set
        {
            if (value != _timeLeft)
            {
                // Stored value is clamped to 0..limit+1; with a limit of 60 the ceiling is 61, so
                // the 60.9 set in Initialize plus any bonus can never exceed 61.
                _timeLeft = Mathf.Clamp(value, 0, GameSettings.Instance.timeModeLimit + 1f);
                if (onTimeLeftChanged != null) onTimeLeftChanged();
            }
        }
    }

    private int _linesBurned;

    public int LinesBurned
    {
        get { return _linesBurned; }
        private set
        {
            if (value != _linesBurned)
            {
                _linesBurned = value;

                // Each burned line adds the board height to Score and requests a theme change,
                // which Update applies once the board is idle; on a 6x6 board three burns add 18.
                // Resetting to 0 adds nothing.
                if (value != 0)
                {
                    Score += Board.Instance.height;
                    mChangeTheme = true;
                }

                if (onLinesBurnedChanged != null) onLinesBurnedChanged();
            }
        }
    }

    private bool _tutorialPassed;

    public bool TutorialPassed
    {
        get { return this._tutorialPassed; }
        set
        {
            if (this._tutorialPassed != value)
            {
                this._tutorialPassed = value;
                // Persisted flags raise UserPrefs.protectedDataChanged on change, as do AdsRemoved
                // and both best scores; TutorialRepeat does not.
                UserPrefs.protectedDataChanged = true;
            }
        }
    }

    private bool _tutorialRepeat;

    public bool TutorialRepeat
    {
        get { return this._tutorialRepeat; }
        set
        {
            if (this._tutorialRepeat != value)
            {
                this._tutorialRepeat = value;
            }
        }
    }

    private bool _adsRemoved;

    public bool AdsRemoved
    {
        get { return this._adsRemoved; }
        set
        {
            if (this._adsRemoved != value)
            {
                this._adsRemoved = value;
                DebugHelper.Log("AdsRemoved: " + value);
                if (onAdsRemovedChanged != null)
                {
                    DebugHelper.Log("onAdsRemovedChanged != null");
                    onAdsRemovedChanged();
                }

                UserPrefs.protectedDataChanged = true;
            }
        }
    }


    public bool BestScoreReached { get; private set; }

    private int _bestEndlessScore;

    public int BestEndlessScore
    {
        get { return this._bestEndlessScore; }
        set
        {
            if (this._bestEndlessScore != value)
            {
                this._bestEndlessScore = value;
                UserPrefs.protectedDataChanged = true;
            }
        }
    }

    private int _bestTimedScore;

    public int BestTimedScore
    {
        get { return this._bestTimedScore; }
        set
        {
            if (this._bestTimedScore != value)
            {
                this._bestTimedScore = value;
                UserPrefs.protectedDataChanged = true;
            }
        }
    }

    /// <summary>
    /// Routes to the best score of the current mode; Tutorial reads 0. The setter broadcasts
    /// NewBestScore even when it stores nothing.
    /// </summary>
    public int BestScore
    {
        get
        {
            if(gameMode == GameMode.Endless)
            {
                return BestEndlessScore;
            }
            else if(gameMode == GameMode.Timed)
            {
                return BestTimedScore;
            }

            return 0;

        }
        private set
        {
            if (gameMode == GameMode.Endless)
            {
                BestEndlessScore = value;
            }
            else if (gameMode == GameMode.Timed)
            {
                BestTimedScore = value;
            }

            Messenger.Broadcast("NewBestScore");
        }
    }

    private int _score;

    public int Score
    {
        get { return this._score; }
        set
        {
            // Changes are dropped in Tutorial mode. A higher score immediately becomes the new
            // best and marks BestScoreReached for the rest of the round.
            if (gameMode != GameMode.Tutorial && _score != value)
            {
                this._score = value;

                #region Updating 'best score'

                if (this.Score > this.BestScore)
                {
                    this.BestScore = this.Score;
                    this.BestScoreReached = true;
                }
                #endregion

                if (onScoreChanged != null) onScoreChanged();
            }
        }
    }

    /// <summary>
    /// Reading defaults to 1 when the key is absent. Each assignment, such as the ++ in Start, adds
    /// one to the stored count and saves PlayerPrefs immediately.
    /// </summary>
    public int GameSession
    {
        get { return PlayerPrefs.GetInt("SessionGame", 1); }
        set
        {
            PlayerPrefs.SetInt("SessionGame", PlayerPrefs.GetInt("SessionGame", 0) + 1);
            PlayerPrefs.Save();
        }
    }
    public int GameGount
    {
        get { return PlayerPrefs.GetInt("CountGame", 1); }
        set
        {
            PlayerPrefs.SetInt("CountGame", PlayerPrefs.GetInt("CountGame", 0) + 1);
            PlayerPrefs.Save();
        }
    }
    public bool AdsSkip;

    /// <summary>
    /// Per-side burn counters, reset in Initialize and incremented by ColumnBurned and RowBurned.
    /// </summary>
    public int LeftBurnedColumns { get; private set; }
    public int RightBurnedColumns { get; private set; }
    public int TopBurnedRows { get; private set; }
    public int BottomBurnedRows { get; private set; }
    
    #endregion

    #endregion

    /// <summary>
    /// Non-null only after LoadStoredGame found a save, until ClearStoredGame runs;
    /// LoadOccupiedTiles and LoadPlayer read from it.
    /// </summary>
    private StoredGameData _storedGameData;

    public bool HasStoredGame
    {
        get
        {
            return _storedGameData != null;
        }
    }

    #region Init

    /// <summary>
    /// Order matters here. gameMode is set first because the Score, BestScore and analytics values
    /// depend on it. The board is sized before board.Initialize, and the stored game is loaded
    /// after that so its values overwrite the resets. StopTimer leaves the round paused until
    /// StartTimer runs or a line burns with no popup open.
    /// </summary>
    public void Initialize(GameMode mode)
    {
        gameMode = mode;

        mCheckCanBurnLine = false;
        mChangeTheme = false;

        // Counters are reset through their setters, so listeners fire only where a value was
        // non-zero.
        LinesBurned = 0;

        LeftBurnedColumns = 0;
        RightBurnedColumns = 0;
        TopBurnedRows = 0;
        BottomBurnedRows = 0;

        saveMeTimes = 0;

        Score = 0;
        MovesMade = 0;
        BestScoreReached = false;
        IsPlayerMoving = false;
        // A limit of 60 starts the countdown at 60.9.
        TimeLeft = GameSettings.Instance.timeModeLimit +0.9f;

        currTile = null;

        StopTimer();

        if (gameMode == GameMode.Timed)
        {
            board.width = 4;
            board.height = 4;
            timeLabel.SetActive(true);
        }
        else if (gameMode == GameMode.Endless)
        {
            board.width = 6;
            board.height = 6;
            timeLabel.SetActive(false);
        }
        else if (gameMode == GameMode.Tutorial)
        {
            board.width = 6;
            board.height = 6;

            timeLabel.SetActive(false);
        }

        board.Initialize();

        LoadStoredGame();

        hudHeader.SetActive(gameMode != GameMode.Tutorial);
        hudTutorial.SetActive(gameMode == GameMode.Tutorial);

        if (gameMode == GameMode.Timed || gameMode == GameMode.Endless)
        {
            // Only Restart sets mRestarting, so a fresh spawn happens on restart but not on the
            // first initialization.
            if (mRestarting)
            {
                board.Spawn();
            }
            
        }

        if (onGameInitialized != null)
        {
            onGameInitialized();
        }

        // Counts every initialized round, Tutorial included.
        GameGount++;
        GameAnaliticsParametrProcessor.StartGameDuration();

        GameAnaliticsParametrProcessor.movesMade = MovesMade;
        GameAnaliticsParametrProcessor.linesBurned = LinesBurned;
        GameAnaliticsParametrProcessor.saveMeUsedTimes = 0;
        GameAnaliticsParametrProcessor.gameMode = GetGameMode().ToString();
        GameAnaliticsParametrProcessor.score = Score;

        // The start event is sent only after the tutorial has been passed.
        if (TutorialPassed)
        {
            SendAnaliticsEvent("PlayGame:Start:" + mode);
        }

        AdsSkip = false;
    }    
    #endregion

    #region Flows and logic

    #region Init callbacks
    private void Awake()
    {
        _instance = this;
    }

    private void Start()
    {
        #region Protected data
        GameSession ++;
        #endregion
    }

    private bool mRestarting;
    /// <summary>
    /// ClearStoredGame runs before Initialize so LoadStoredGame finds no save and the round starts
    /// empty. mRestarting is true only for the duration of Initialize.
    /// </summary>
    public void Restart()
    {
        Messenger.Broadcast("OnRestartGame");
        mRestarting = true;
        ClearStoredGame();
        Initialize(gameMode);
        mRestarting = false;

        AdsSkip = false;
    }
    #endregion

    /// <summary>
    /// The Tile and Board events are static, so every subscription here must be undone in
    /// OnDisable, or a disabled controller keeps receiving clicks and burns.
    /// </summary>
    private void OnEnable()
    {
        #region Events
        Tile.onClickCallback += OnTileClick;
        Tile.onPlayerMoved += PlayerMoved;
        Board.RowBurnedCallback += RowBurned;
        Board.ColumnBurnedCallback += ColumnBurned;

        Messenger.AddListener("ShowRewardebleVideo", SaveMe);
        #endregion
    }

    private void OnDisable()
    {
        #region Events
        Tile.onClickCallback -= OnTileClick;
        Tile.onPlayerMoved -= PlayerMoved;
        Board.RowBurnedCallback -= RowBurned;
        Board.ColumnBurnedCallback -= ColumnBurned;

        Messenger.RemoveListener("ShowRewardebleVideo", SaveMe);
        #endregion
    }

    private void Update()
    {
        // The countdown runs only while unpaused. TimeLeft >= 0 keeps ticking at exactly zero, so
        // CheckTimer still sees it.
        if (gameMode == GameMode.Timed && TimeLeft >= 0 && !gameWasFinished)
        {
            TimeLeft -= Time.deltaTime;
            CheckTimer();
        }

        // Deferred burn check requested by LoadStoredGame. It runs once a player tile is set and
        // nothing is animating, then clears the request.
        if (currTile != null && !IsPlayerMoving && !board.IsBusy && mCheckCanBurnLine )
        {
            mCheckCanBurnLine = false;
            CheckCanBurnLine();
        }

        if (mChangeTheme && !board.IsBusy)
        {
            mChangeTheme = false;
            ThemeController.Instance.SetNextTheme();
        }
    }

    private void CheckTimer()
    {
        // If time runs out while a move or burn is animating, only the timer stops here.
        // CheckCanBurnLine calls CheckTimer again after the board settles, and that call opens
        // save-me.
        if (TimeLeft <= 0)
        {
            StopTimer();
            if (IsPlayerMoving || Board.Instance.IsBusy)
            {
            }
            else
            {
                ShowMessage(Localization.Get("const_out_of_time"));
                DebugHelper.Log("OpenSaveMe");
                OpenSaveMe();
            }
        }
    }

    public void StopTimer()
    {
        gameWasFinished = true;
        if(onGamePause!=null)
        {
            onGamePause(true);
        }
    }

    public void StartTimer()
    {
        gameWasFinished = false;
        if(onGamePause!=null)
        {
            onGamePause(false);
        }
    }

    #endregion

    #region Logic

    public GameMode GetGameMode()
    {
        return gameMode;
    }

    public void SetGameMode(GameMode mode)
    {
        gameMode = mode;
    }

    public void SetPlayer(Tile tile)
    {
        currTile = tile;
    }

    public Tile GetPlayer()
    {
        return currTile;
    }

    /// <summary>
    /// A legal move lands on a free tile exactly one knight step away. For example, from (2,2) to
    /// (4,3) gives dx=2, dy=1, which is accepted; (4,4) gives dx=2, dy=2, which is rejected.
    /// </summary>
    public bool CanMoveTo(Tile tile)
    {
        if (tile == null || tile.State == TileState.OCCUPIED || tile.State == TileState.PLAYER ||
            tile.State == TileState.UNAVAILABLE)
            return false;
        if (currTile == null)
            return true;

        int dx = Math.Abs(currTile.X - tile.X);
        int dy = Math.Abs(currTile.Y - tile.Y);

        return (dx == 2 && dy == 1) || (dx == 1 && dy == 2);
    }

    /// <summary>
    /// Same knight-step rule between two given tiles, without consulting the current player tile.
    /// </summary>
    public bool CanMoveFromTo(Tile from, Tile to)
    {
        if (from == null || to == null || to.State == TileState.OCCUPIED || to.State == TileState.PLAYER ||
            to.State == TileState.UNAVAILABLE)
            return false;

        if (to == from)
            return false;

        int dx = Math.Abs(from.X - to.X);
        int dy = Math.Abs(from.Y - to.Y);

        return (dx == 2 && dy == 1) || (dx == 1 && dy == 2);
    }

    /// <summary>
    /// Checks only the geometry and that the target is not the player; occupied or unavailable
    /// targets still pass.
    /// </summary>
    public bool CanLMove(Tile from, Tile to)
    {
        if (from == null || to == null || to.State == TileState.PLAYER)
            return false; 

        int dx = Math.Abs(from.X - to.X);
        int dy = Math.Abs(from.Y - to.Y);

        return (dx == 2 && dy == 1) || (dx == 1 && dy == 2);
    }

    #endregion

    #region Callbacks
    private void OnTileClick( Tile tile)
    {
        if (gameWasFinished && gameMode != GameMode.Tutorial)
            return;

        // Also covers the tutorial's own click gating and any move or burn animation in progress.
        if (!IsTileClickAllowed())
        {
            return;
        }

        if (CanMoveTo(tile))
        {
            Board.Instance.ShowMovableTiles(false);

            // Each accepted move scores one point. IsPlayerMoving is set before the animation
            // starts, so further clicks are refused until PlayerMoved clears it.
            MovesMade++;
            Score++;
            IsPlayerMoving = true;
            currTile.PlayerMove(tile);

            playerMoveEffect.PlayEffect();
        }
        else
        {
            wrongTileEffect.PlayEffect();
        }
    }

    /// <summary>
    /// Raised by Tile when the move animation ends; the previous tile is kept in lastTile.
    /// </summary>
    private void PlayerMoved(Tile tile)
    {
        IsPlayerMoving = false;

        lastTile = currTile;
        currTile = tile;

        CheckCanBurnLine();

    }

    private bool mCheckCanBurnLine;
    private bool mChangeTheme = false;
    public void CheckCanBurnLine()
    {
        // In Timed mode the check still runs after a time-out stop (TimeLeft at zero), so burns
        // from the last move resolve. In Endless mode any stop blocks it. Tutorial has no guard.
        if (gameMode == GameMode.Timed)
        {
            if (gameWasFinished && TimeLeft > 0.0f)
            {
                return;
            }
        }
        else if (gameMode == GameMode.Endless)
        {
            if (gameWasFinished) return;
        }

        if (IsPlayerMoving) return;
        if (board.IsBusy) return;

        // Sampling the diagonal tile (i,i) gives row i and column i in one pass, so on a square
        // board every row and column is tested. Each burn adds a time bonus in Timed mode.
        for (int i = 0, size = Math.Max(Board.Instance.width, Board.Instance.width); i < size; i++)
        {
            Tile sample = Board.Instance.GetTile(i, i);
            if (sample != null)
            {
                if (Board.Instance.CanBurnColumn(sample.X))
                {
                    Board.Instance.BurnColumn(sample.X);
                    AddTimeBonus();
                }
                if (Board.Instance.CanBurnRow(sample.Y))
                {
                    Board.Instance.BurnRow(sample.Y);
                    AddTimeBonus();
                }
            }
        }

        // While burns animate, the board is busy and this block is skipped. The burn callbacks
        // reach LineBurned, which calls this method again to finish the check.
        if (!Board.Instance.IsBusy)
        {
            // With no reachable tile left, the player is blocked. Otherwise a pending time-out is
            // acted on, and the next moves are highlighted.
            if (Board.Instance.GetAvailableTiles().Count <= 0)
            {
                ShowMessage(Localization.Get("const_you_are_blocked"));

                OpenSaveMe();
            }
            else
            {
                CheckTimer();
                Board.Instance.MarkMovableTiles(true);
            }
            
        }
        
    }
    #region Save me

    /// <summary>
    /// Stops the timer so nothing else ticks during the delay. If Board reports a possible way from
    /// the player tile, save-me may be offered; otherwise the round ends after the same delay.
    /// </summary>
    private void OpenSaveMe()
    {
        AdsSkip = false;

        if(gameMode == GameMode.Tutorial)
        {
            return;
        }

        GameAnaliticsParametrProcessor.score = Score;

        if (gameMode == GameMode.Endless)
        {
            GameAnaliticsParametrProcessor.bestScoreEndless = BestEndlessScore;
        }
        else if(gameMode == GameMode.Timed)
        {
            GameAnaliticsParametrProcessor.bestScoreTimed = BestTimedScore;
        }
            

        StopTimer();

        if (HasWay())
        {
            StartCoroutine(WaitAfterBlocked(gameOverDelay));
        }
        else
        {
            DebugHelper.LogError("Way not found, game over");
            StartCoroutine(WaitGameEnd(gameOverDelay));
        }

    }

    private bool HasWay()
    {
        return Board.Instance.IsWay(currTile);
    }

    private IEnumerator WaitGameEnd(float delay)
    {

        yield return new WaitForSeconds(delay);

        GameOver();

        ShowMessage(Localization.Get(string.Empty));
        DebugHelper.Log("Saveme-3");
    }

    private IEnumerator WaitAfterBlocked(float delay)
    {
      

        yield return new WaitForSeconds(delay);

        // Save-me is offered only when all of these hold: a rewarded ad is ready; the score meets
        // the minimum; save-me has not yet been offered this round; enough time and enough games
        // have passed since the stored PlayerPrefs marks; and the score is close to the record.
        // With a percent of 20 and a best of 100, the score must give more than 80, so 81 or
        // higher.
        bool saveMeCondition = UnityAdsController.Instance.IsRewaedabeleReady(UnityAdsController.Instance.revardZoneId)  && Score >= GameSettings.Instance.saveMeMinimumScore
                               && saveMeTimes <= 0 && TimeUtils.GetTimeStamp() - PlayerPrefs.GetInt("SaveMeUsedAt", 0) > GameSettings.Instance.saveMeTimeGap 
                               && (float)Score / (float)BestScore * 100f > 100 - GameSettings.Instance.saveMePercentToRecord
                               && GameGount - PlayerPrefs.GetInt("LastGamesCountSaveMe", 0) > GameSettings.Instance.saveMeGamesGap;

        DebugHelper.Log("WaitAfterBlocked conditional: " + saveMeCondition);

        ShowMessage(string.Empty);

        if (saveMeCondition )
        {
            PopupStack.Instance.OpenSaveMe();
            saveMeTimes++;
        }
        else if(RateUsAlertManager.Instance.CheckRateUs(Score >= BestScore, _gameMode))
        {
            DebugHelper.Log("OpenRateUs Popup");
        }
        else
        {
            GameOver();
        }

        
    }

    /// <summary>
    /// Handler for the ShowRewardebleVideo message. It closes all popups and asks Board to clear
    /// tiles around the player. The timer stays stopped until OnClearedTheWay calls StartTimer.
    /// </summary>
    public void SaveMe()
    {
        PopupStack.Instance.CloseAllPopup();

        Board.Instance.ClearPlayersWay(currTile);
        saveMeUsed.PlayEffect();
    }

    #endregion


    public void GameOver()
    {
        // Clearing the save first means a finished round cannot be resumed. The best score of the
        // current mode is reported, not the round score.
        ClearStoredGame();
        GameAnaliticsParametrProcessor.EndGameDuration();
        GameAnaliticsParametrProcessor.movesMade = MovesMade;
        GameAnaliticsParametrProcessor.linesBurned = LinesBurned;
        GameAnaliticsParametrProcessor.saveMeUsedTimes = saveMeTimes;

        if (gameMode == GameMode.Endless)
        {
            GameAnaliticsParametrProcessor.bestScoreEndless = BestEndlessScore;
        }
        else if (gameMode == GameMode.Timed)
        {
            GameAnaliticsParametrProcessor.bestScoreTimed = BestTimedScore;
        }

        LeaderBoardsManager.Instance.ReportScore(BestScore);

        Messenger.Broadcast("GameOver");

        PopupStack.Instance.allowTriggerAds = true;

        PopupStack.Instance.OpenGameEnd();
       
    }

    public void OnClearedTheWay()
    {
        // In Timed mode, only a nearly expired clock gets the bonus. A bonus of 5 adds 5.5
        // seconds, still capped by the TimeLeft clamp.
        if (gameMode == GameMode.Timed && TimeLeft < GameSettings.Instance.saveMeTimedSecLeft)
        {
            TimeLeft += GameSettings.Instance.saveMeTimedBonus + 0.5f;
            Messenger.Broadcast("TimeBonusOnLineBurn", GameSettings.Instance.saveMeTimedBonus);
        }

        StartTimer();

        Board.Instance.MarkMovableTiles(true);
    }

    private void ColumnBurned(int index)
    {
        // Indices at or past the middle count as right. On a 6-wide board, 3 to 5 are right and 0
        // to 2 are left; on 4-wide, 2 and 3 are right.
        if (index >= board.width/2)
        {
            RightBurnedColumns++;
        }
        else
        {
            LeftBurnedColumns++;
        }
        LineBurned();
    }

    private void RowBurned(int index)
    {
        // Rows at or past the middle are counted as top; on a 6-high board those are rows 3 to 5.
        if (index >= board.height/2)
        {
            TopBurnedRows ++;
        }
        else
        {
            BottomBurnedRows++;
        }
        LineBurned();
    }

    private void LineBurned()
    {
        if (TutorialPassed)
        {
            // Achievements count burns only after the tutorial has been passed; LinesBurned++ also
            // adds the row score through its setter.
            AchievementsManager.Instance.IncrementParameterValue(AchievementParameters.LinesBurned, 1);
        }
        LinesBurned++;

        // A burn unpauses the round unless a popup is open.
        if (PopupStack.CurrentPopup == null)
        {
            gameWasFinished = false;
        }

        CheckCanBurnLine();
   }

    private void AddTimeBonus()
    {
        if (gameMode == GameMode.Timed)
        {
            // A bonus of 3 adds 3.5 seconds but announces 3.
            TimeLeft += GameSettings.Instance.timeModeLineBurnBonus +0.5f;
            Messenger.Broadcast("TimeBonusOnLineBurn", (int)GameSettings.Instance.timeModeLineBurnBonus);
        }
    }

    #endregion

    #region Tutorial

    public void StartTutorial()
    {
        // The TutorialController must sit on the same GameObject. Until this runs, the tutorial
        // checks below treat the controller as absent and allow clicks and hints.
        tutorialController = GetComponent<TutorialController>();
        tutorialController.StartTutorial();
    }

    public void ShowTutorialHint(Tile tile, bool mark)
    {
        if (gameMode == GameMode.Tutorial)
        {
            tutorialController.MarkMovableHint(tile, mark);
        }
    }

    public bool IsTileClickAllowed()
    {
        if (IsPlayerMoving || Board.Instance.IsBusy)
        {
            return false;
        }

        if (gameMode == GameMode.Tutorial)
        {
            if (tutorialController != null)
            {
                if (!tutorialController.IsTileClickAllowed)
                {
                    return false;
                }
            }
        }
        return true;
    }

    public bool IsTileHintAllowed()
    {
        if (IsPlayerMoving || Board.Instance.IsBusy)
        {
            return false;
        }

        if (gameMode == GameMode.Tutorial)
        {
            if (tutorialController != null)
            {
                if (!tutorialController.IsTileHintAllowed)
                {
                    return false;
                }
            }
        }

        return true;
    }

    public bool PrefillLineTile(bool row, Tile tile, int inserted)
    {
        if (gameMode == GameMode.Tutorial)
        {
            if (tutorialController != null)
            {
                // Outside Tutorial mode, or before StartTutorial, nothing is prefilled and false
                // is returned.
                return tutorialController.PrefillLineTile(row, tile, inserted);
            }
        }
        return false;
    }

    public TutorialController GetTutorialController()
    {
        return tutorialController;
    }

    #endregion

    #region Analitics

    private void SendAnaliticsEvent(string eventName)
    {
        // The single trigger component is reused: its eventName is overwritten before each event
        // is fired.
        if (gameEvent != null && !string.IsNullOrEmpty(eventName))
        {
            gameEvent.eventName = eventName;
            gameEvent.TriggerEvent();
        }
    }

    #endregion

    #region Saving&loading

    /// <summary>
    /// Removes both the persisted save for the current mode and the loaded copy, so HasStoredGame
    /// becomes false.
    /// </summary>
    private void ClearStoredGame()
    {
        UserPrefs.ClearStoredGame(gameMode);
        _storedGameData = null;
    }

    private void StoreCurrentGame()
    {
        //disable store for tutorial
        if (gameMode == GameMode.Tutorial) return;

        // A blocked or timed-out board is never saved and any old save is removed, so resuming
        // cannot land in a finished game.
        if (Board.Instance.GetAvailableTiles().Count <= 0 || gameMode == GameMode.Timed && TimeLeft <= 0)
        {
            UserPrefs.ClearStoredGame(gameMode);
            return;
        }
        // Only occupied and player tiles are written, as x, y and state entries. Every other tile
        // is left to whatever board.Initialize produces on load.
        var storedGameData = new StoredGameData();

        storedGameData.score = Score;
        storedGameData.linesBurned = LinesBurned;
        storedGameData.timeLeft = TimeLeft;
        storedGameData.movesMade = MovesMade;
        storedGameData.bestScoreReached = BestScoreReached;
        storedGameData.tiles = new List<Hashtable>();

        board.ForeachTile((Tile tile) => {
            if (tile.State == TileState.OCCUPIED || tile.State == TileState.PLAYER)
            {
                var tileHash = new Hashtable();
                tileHash["x"] = tile.X;
                tileHash["y"] = tile.Y;
                tileHash["s"] = tile.State;
                storedGameData.tiles.Add(tileHash);
            }
        });

        UserPrefs.StoreGame(gameMode, storedGameData);
    }

    private void LoadStoredGame()
    {
        if (gameMode == GameMode.Tutorial)
            return;

        // When no save exists, the cached data is cleared as well, so the restore methods below do
        // nothing.
        if (!UserPrefs.HasStoredGame(gameMode))
        {
            _storedGameData = null;
            return;
        }

        _storedGameData = UserPrefs.GetStoredGame(gameMode);

        // Score goes through its setter, so a restored score above the best also updates the best
        // score.
        Score = _storedGameData.score;
        _linesBurned = _storedGameData.linesBurned; //no need to recalculate absolute amount ...
        TimeLeft = _storedGameData.timeLeft;
        MovesMade = _storedGameData.movesMade;

        if (Score == 0 && (gameMode == GameMode.Endless && BestEndlessScore == 0 || gameMode == GameMode.Timed && BestTimedScore == 0))
            BestScoreReached = true; //account for not having it serialized
        else
            BestScoreReached = _storedGameData.bestScoreReached;

        // Requests a burn check from Update once the restored player is placed and the board is
        // idle.
        mCheckCanBurnLine = true;
    }

    /// <summary>
    /// Marks each saved occupied tile on the board and returns how many were restored; it returns 0
    /// when no save is loaded.
    /// </summary>
    public int LoadOccupiedTiles()
    {
        if (_storedGameData == null) return 0; //nothing to restore

        int tilesLoaded = 0;
        foreach (Hashtable t in _storedGameData.tiles)
        {
            // Convert.ToInt32 accepts the state whether it comes back as the enum or as a plain
            // number.
            if (System.Convert.ToInt32(t["s"]) == (int) TileState.OCCUPIED)
            {
                board.GetTile(System.Convert.ToInt32(t["x"]), System.Convert.ToInt32(t["y"])).State = TileState.OCCUPIED;
                ++tilesLoaded;
            }
        }

        return tilesLoaded;
    }

    /// <summary>
    /// Places the player on the first saved player tile and makes it the current tile.
    /// </summary>
    public void LoadPlayer()
    {
        if (_storedGameData == null) return; //nothing to restore

        foreach (Hashtable t in _storedGameData.tiles)
        {
            if (System.Convert.ToInt32(t["s"]) == (int)TileState.PLAYER)
            {
                var tile = board.GetTile(System.Convert.ToInt32(t["x"]), System.Convert.ToInt32(t["y"]));
                tile.State = TileState.PLAYER;
                SetPlayer(tile);

                return;
            }
        }
    }
    #endregion

    #region Protected?

    private void OnApplicationPause(bool pauseStatus)
    {
        // Saves only when the app is going into the background, not when it resumes.
        if (pauseStatus)
            StoreCurrentGame();
    }

    private void OnApplicationQuit()
    {
        StoreCurrentGame();
    }

    public void OnGameExit()
    {
    }

    public void OnPauseGameExit()
    {
        StoreCurrentGame();
    }

    #endregion

    /// <summary>
    /// Every message is routed through the time label.
    /// </summary>
    private void ShowMessage(string message)
    {
        TimeLeftLabel.Instance.OnMessageShow(message);
    }
}
