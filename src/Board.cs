/*
 * Owns the tile grid for the board game. It builds or resets a width-by-height set of Tile
 * objects, answers queries about their states, and runs line burns. A row or column whose tiles
 * are all occupied or held by the player is burned through BurnRow or BurnColumn, which stagger
 * each tile's Burn outward from the player. When the last burning tile reports through
 * Tile.TileBurnedCallback, LinesBurningCoroutine shifts the remaining tiles, recycles the burned
 * ones at the board edge and refills them through FillLineTile. Spawning runs through a
 * finite-state automaton stepped every frame, and IsBusy combines that automaton with moving,
 * burning and pending lines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Board : MonoBehaviour
{
    public static readonly int max_width = 6;

    /// <summary>
    /// Set in Awake, so it stays null until a Board has woken, and a Board that wakes later
    /// replaces an earlier one.
    /// </summary>
    private static Board _instance = null;

    public static Board Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// True while a spawn state is active, any tile is moving or burning, or a burned row or column
    /// is still waiting in the pending lists for its shift. MarkMovableTiles skips visual marking
    /// while this is true, and OnTileRemoved only reports a cleared way once it is false.
    /// </summary>
    public bool IsBusy
    {
        get
        {
            return fsa.curState != null ||
                HasMovingTiles() || HasBurningTiles() || burningRows.Count > 0 || burningColumns.Count > 0;
        }
    }

    public GameObject tilePrefab;
    public GameObject tileParent;
    /// <summary>
    /// Grid size in tiles. Create lays out width*height tiles and CanBurnRow/CanBurnColumn compare
    /// against these counts, so a size change needs Create rather than Refresh.
    /// </summary>
    public int width = 6, height = 6;
    /// <summary>
    /// Distance between tile centres in panel units; also the one-tile offset used when lines
    /// shift.
    /// </summary>
    public int tileSize = 176;

    public AudioSource lineBurnEffect;
    public AudioSource lineShiftEffect;

    public GameObject playerClone;

    public delegate void LineBurned(int index);
    /// <summary>
    /// Static hooks invoked with the line index once a burned column or row has finished shifting
    /// and has left its pending list.
    /// </summary>
    public static LineBurned ColumnBurnedCallback;
    public static LineBurned RowBurnedCallback;

    private bool isCoroutinWorking;

    /// <summary>
    /// Create fills this list column by column (x outer, y inner), so a tile sits at index
    /// x*height+y. Lookups still search by X and Y rather than relying on that order.
    /// </summary>
    private List<Tile> tiles = new List<Tile>();
    /// <summary>
    /// Indices of lines that have burned but not yet shifted. BurnRow/BurnColumn add to them,
    /// LinesBurningCoroutine removes them, and IsBusy stays true while either list holds an entry.
    /// </summary>
    private List<int> burningColumns = new List<int>();
    private List<int> burningRows = new List<int>();

    /// <summary>
    /// Drives the spawn states below. Spawn chains the states through their nextState fields, and
    /// the single-state Spawn methods clear that field.
    /// </summary>
    private FiniteStateAutomaton fsa;
    private Board_SpawnFreeTilesState spawnFreeTilesState = new Board_SpawnFreeTilesState();
    private Board_SpawnOccupiedTilesState spawnOccupiedTilesState = new Board_SpawnOccupiedTilesState();
    private Board_SpawnPlayerState spawnPlayerState = new Board_SpawnPlayerState();

    void Awake()
    {
        _instance = this;
        fsa = new FiniteStateAutomaton(this);
    }

    void OnEnable()
    {
        // These are static events on Tile, so they are added here and removed in OnDisable to keep
        // a disabled board from reacting to tile burns and removals.
        Tile.TileBurnedCallback += OnTileBurned;
        Tile.TileRemovedCallback += OnTileRemoved;
    }

    void OnDisable()
    {
        Tile.TileBurnedCallback -= OnTileBurned;
        Tile.TileRemovedCallback -= OnTileRemoved;
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Advances whichever spawn state is active; each state relies on this per-frame step to
        // notice that its tweens have finished.
        fsa.Step();
    }

    /// <summary>
    /// Puts every existing tile back into its starting look and state NONE without instantiating
    /// anything. Initialize uses this when the tile count still matches the grid.
    /// </summary>
    public void Refresh()
    {
        foreach (Tile tile in tiles)
        {
            tile.playerScale.ResetToBeginning();
            tile.occupiedScale.ResetToBeginning();

            tile.movableCellSprite.alpha = 0f;
            tile.freeCellSprite.alpha = 0.4f;
            tile.playerCellSprite.alpha = 1f;
            tile.occupiedCellSprite.alpha = 0f;

            tile.playerScale.transform.localScale = Vector3.zero;
            tile.occupiedScale.transform.localScale = Vector3.zero;

            tile.MarkMovableTile(false);
            tile.ShowArrow(false);
            tile.State = TileState.NONE;
        }
    }

    /// <summary>
    /// Destroys all children of tileParent and instantiates a fresh grid centred on the parent,
    /// plus one extra tile that serves as the player clone.
    /// </summary>
    public void Create()
    {
        tiles.Clear();

        NGUITools.DestroyChildren(tileParent.transform);

        // Sets the panel's clip region to the full grid size in panel units, e.g. 6*176 = 1056 on
        // each side.
        gameObject.GetComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, width * tileSize, height * tileSize);

        float tileOffset = tileSize;
        // Half the span between the first and last tile centres, which centres the grid. With
        // width 6 and tileSize 176, posX = 176*5/2 = 440, so the columns sit at -440, -264, ...,
        // 440.
        float posX = tileOffset * (width - 1) / 2f;

        float spawPosX = -posX;
        float spawPosY = -tileOffset * (height - 1) / 2f;

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                GameObject newTileObj = (GameObject)Instantiate(tilePrefab);
                newTileObj.transform.parent = tileParent.transform;

                newTileObj.transform.localPosition = new Vector3(spawPosX, spawPosY, 0);
                newTileObj.transform.localScale = Vector3.one;
                newTileObj.transform.localRotation = Quaternion.identity;

                newTileObj.name = string.Format("Tile ({0},{1})", x, y);

                Tile newTile = newTileObj.AddMissingComponent<Tile>();
                newTile.X = x;
                newTile.Y = y;
                tiles.Add(newTile);

                newTile.State = TileState.NONE;

                spawPosY += tileOffset;
            }

            spawPosX += tileOffset;
            spawPosY = -posX;
        }

        // The clone is a separate tile, kept outside the tiles list and set to PLAYER, that
        // ShowPlayerClone moves around. It starts at world position (2000, 2000).
        playerClone = (GameObject)Instantiate(tilePrefab);
        playerClone.transform.parent = tileParent.transform;

        playerClone.transform.position = new Vector3(2000, 2000, 0);
        playerClone.transform.localScale = Vector3.one;
        playerClone.transform.localRotation = Quaternion.identity;

        playerClone.name = string.Format("Tile PlayerClone");

        Tile newPlayerTile = playerClone.AddMissingComponent<Tile>();
        newPlayerTile.State = TileState.PLAYER;

        // Raising every widget's depth by 3 draws the clone above the grid tiles.
        foreach (UIWidget w in playerClone.GetComponentsInChildren<UIWidget>(true))
        {
            w.depth += 3;
        }
    }

    public void Initialize()
    {
        // Reuses the grid when its size still matches width*height; otherwise rebuilds it from
        // scratch.
        if (tiles.Count == width * height)
        {
            Refresh();
        }
        else
        {
            Create();
        }
    }

    public void ShowPlayerClone(Vector3 pos)
    {
        // Takes a world position, unlike the grid tiles, which are placed by local position.
        playerClone.transform.position = pos;
    }

    public List<Tile> GetAvailableTiles()
    {
        return tiles.FindAll(
                        delegate(Tile tile)
                        {
                            return GameController.Instance.CanMoveTo(tile);
                        }
                       );
    }

    /// <summary>
    /// Linear search by coordinates; returns null when no tile matches, such as for an index
    /// outside the grid.
    /// </summary>
    public Tile GetTile(int x, int y)
    {
        return tiles.Find(
                    delegate(Tile t)
                    {
                        return t.X == x && t.Y == y;
                    }
               );
    }

    /// <summary>
    /// When marking, first hides the arrows on GameController's last tile and player tile. Every
    /// tile then verifies itself. Each FREE or MOVABLE tile becomes MOVABLE only if marking is on
    /// and the player can move there; otherwise it becomes FREE. Calling with false therefore turns
    /// all MOVABLE tiles back to FREE.
    /// </summary>
    public void MarkMovableTiles(bool mark = true)
    {
        if(mark)
        {
            Tile lastTile = GameController.Instance.LastTile;
            if(lastTile != null)
            {
                lastTile.ShowArrow(false);
            }
            GameController.Instance.GetPlayer().ShowArrow(false);
        }

        foreach (Tile tile in tiles)
        {
            tile.VerifyMovableTile(mark);
        }

        bool isMovableTile = false;
        foreach (Tile tile in tiles)
        {
            if (tile.State == TileState.FREE || tile.State == TileState.MOVABLE)
            {
                isMovableTile = GameController.Instance.CanMoveTo(tile) && mark;
                    if (isMovableTile)
                    {
                        tile.State = TileState.MOVABLE;
                    }
                    else
                    {
                        tile.State = TileState.FREE;
                    }

                // The state change always happens, but the visual marker is left alone while the
                // board is busy.
                if (!IsBusy)
                {
                    tile.MarkMovableTile(isMovableTile);
                }
            }
        }
    }

    public void MarkNextMovehintTiles(Tile from, bool hint)
    {
        foreach (Tile tile in tiles)
        {
            // The same flag is passed as both of HintNextMovable's boolean arguments.
            tile.HintNextMovable(from, hint, hint);
        }
    }

    public void ShowMovableTiles(bool show)
    {
        foreach (Tile tile in tiles)
        {
            tile.MarkMovableTile(show);
        }
    }

    /// <summary>
    /// Calls VerifyMovableTile(false) on every tile, without the state pass that MarkMovableTiles
    /// does.
    /// </summary>
    public void RemarkMovableTiles()
    {
        foreach (Tile tile in tiles)
        {
            tile.VerifyMovableTile(false);
        }
    }

    public void ShowArrows(bool show)
    {
        foreach (Tile tile in tiles)
        {
            tile.ShowArrow(show);
        }
    }

    /// <summary>
    /// A row can burn when every one of its tiles is OCCUPIED or holds the player. With width 6,
    /// five occupied tiles plus the player tile give 6 and return true. CanBurnColumn does the same
    /// per column, against height.
    /// </summary>
    public bool CanBurnRow(int index)
    {
        int occupiedCount = 0;
        foreach (Tile tile in tiles)
        {
            if (tile.Y == index)
            {
                if (tile.State == TileState.OCCUPIED || tile.State == TileState.PLAYER) occupiedCount++;
            }
        }

        return occupiedCount == width;
    }

    public bool CanBurnColumn(int index)
    {
        int occupiedCount = 0;
        foreach (Tile tile in tiles)
        {
            if (tile.X == index)
            {
                if (tile.State == TileState.OCCUPIED || tile.State == TileState.PLAYER) occupiedCount++;
            }
        }

        return occupiedCount == height;
    }

    public float GetTileOffset()
    {
        return tileSize;
    }

    /// <summary>
    /// One tile size along a single axis; the line-shift code passes these to MoveTileFromTo as the
    /// outward offset.
    /// </summary>
    public Vector3 GetTileOffsetX()
    {
        return new Vector3(GetTileOffset(), 0, 0);
    }

    public Vector3 GetTileOffsetY()
    {
        return new Vector3(0, GetTileOffset(), 0);
    }

    public bool HasMovingTiles()
    {
        foreach (Tile tile in tiles)
        {
            if (tile.IsMoving) return true;
        }

        return false;
    }

    private bool HasBurningTilesInRow(int index)
    {
        foreach (Tile tile in tiles)
        {
            if (tile.Y == index && tile.IsBurning)
            {
                return true;
            }
        }

        return false;
    }

    private bool HasBurningTilesInColumn(int index)
    {
        foreach (Tile tile in tiles)
        {
            if (tile.X == index && tile.IsBurning)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasBurningTiles()
    {
        foreach (Tile tile in tiles)
        {
            if (tile.IsBurning)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasColoringTiles()
    {
        foreach (Tile tile in tiles)
        {
            if (tile.IsColoring)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Depth-limited search for any chain of deep moves starting from startTile, using
    /// GameController.CanMoveFromTo. Each level decrements deep and returns true once deep reaches
    /// zero. prev only blocks a move straight back to the tile just left, so longer loops are
    /// allowed. With deep 2, the result is true if start can reach A and A can reach some tile
    /// other than start.
    /// </summary>
    public bool PlayerCanMoveASetainAmountOfSteps(Tile startTile, int deep, Tile prev = null)
    {
        if (deep > 0)
        {
            deep--;
        }
        else
        {
            return true;
        }

        foreach (Tile tile in tiles)
        {
            if (GameController.Instance.CanMoveFromTo(startTile, tile) && tile != prev)
            {
                if (PlayerCanMoveASetainAmountOfSteps(tile, deep, startTile))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Collects routes of depth saveMeDepth plus increaseDeep, clamped to 0..5, that contain at
    /// least one empty tile. Returns true only when there are two or more such routes; one route or
    /// none gives false.
    /// </summary>
    public bool IsWay(Tile tile, int increaseDeep = 0)
    {
        var allWays = new List<LinkedList<Tile>>();
        FindWays(tile, null, null, Mathf.Clamp(GameSettings.Instance.saveMeDepth + increaseDeep, 0, 5), ref allWays);
        List<LinkedList<Tile>> usableWays = FilterAllWays(allWays);
        if (usableWays == null || usableWays.Count == 0)
        {
            return false;
        }

        return usableWays.Count > 1;
    }

    /// <summary>
    /// Burns occupied tiles off the player's possible routes so play can continue. Routes are
    /// searched at saveMeDepth plus increaseDeep. When none of them has an empty tile, the search
    /// retries one level deeper, and once increaseDeep exceeds 1 it falls back to every route
    /// found, empty tile or not. With saveMeDepth 2, depths 2, 3 and 4 are tried.
    /// </summary>
    public void ClearPlayersWay(Tile tile, int increaseDeep = 0)
    {
        if (tile == null)
        {
            return;
        }

        int deep = Mathf.Clamp(GameSettings.Instance.saveMeDepth + increaseDeep, 0, 5);
        // At least one tile per step of depth and never more than 6; e.g. depth 3 with a setting
        // of 2 gives amount 3.
        int amount = Mathf.Clamp(GameSettings.Instance.saveMeRemoveTilesAmount, deep, 6);

        int count = 0;

        var allWays = new List<LinkedList<Tile>>();
        FindWays(tile, null, null, deep, ref allWays);
        List<LinkedList<Tile>> usableWays = FilterAllWays(allWays);
        // usableWays is never null here because FilterAllWays always returns a list.
        if (usableWays.Count == 0)
        {
            if (increaseDeep > 1)
            {
                usableWays = allWays;
            }
            else
            {
                ClearPlayersWay(tile, increaseDeep + 1);
                return;
            }
        }
        var forRemove = new List<Tile>();
        // Picks routes at random, one at a time, collecting their OCCUPIED tiles until amount is
        // reached. Each used route is dropped from the list. If the routes run out first, an error
        // is logged and only what was collected is burned.
        while (count < amount)
        {
            if (usableWays == null || usableWays.Count == 0)
            {
                DebugHelper.LogError("Error");
                break;
            }

            var way = usableWays[0];
            if (usableWays.Count > 1)
            {
                way = usableWays[Random.Range(0, usableWays.Count)];
            }

            foreach (var t in way)
            {
                if (t.State == TileState.OCCUPIED)
                {
                    forRemove.Add(t);
                    count++;
                }

                if (count >= amount)
                {
                    break;
                }
            }

            usableWays.Remove(way);
        }

        foreach (var t in forRemove)
        {
            t.StartSavemeBurn();
        }

        // With nothing on the ways to burn, play goes on as after a burn.
        if (forRemove.Count == 0)
        {
            GameController.Instance.OnClearedTheWay();
        }
    }

    /// <summary>
    /// Raised when a tile is removed; reports a cleared way only once the board has gone idle.
    /// </summary>
    void OnTileRemoved(Tile tile)
    {
        if (!IsBusy)
        {
            GameController.Instance.OnClearedTheWay();
        }
    }

    /// <summary>
    /// Depth-first walk over GameController.CanLMove steps. way holds the current path and is
    /// shared across the recursion: each level appends its start tile before recursing and removes
    /// it afterwards, so sibling branches see the same prefix. When deep runs out, a copy of the
    /// path is stored. The tile reached at that last step is not added, so with deep 2 a stored
    /// path is [start, tile after one step]. Paths that cannot reach full depth are never stored,
    /// and a tile may repeat within a path.
    /// </summary>
    private void FindWays(Tile startTile, LinkedList<Tile> way, Tile last, int deep, ref List<LinkedList<Tile>> allWays)
    {
        if (deep > 0)
        {
            deep--;
        }
        else
        {
            if (way != null)
            {
                allWays.Add(new LinkedList<Tile>(way));
            }
            return;
        }

        if (way == null)
        {
            way = new LinkedList<Tile>();
        }
        
        way.AddLast(startTile);
        foreach (Tile tile in tiles)
        {
            if (GameController.Instance.CanLMove(startTile, tile))
            {
                FindWays(tile, way, startTile, deep, ref allWays);
            }
        }
        way.RemoveLast();
    }

    /// <summary>
    /// Keeps, in their original order, the paths that contain at least one tile whose IsEmpty is
    /// true. The result is a new list that is empty, not null, when nothing qualifies.
    /// </summary>
    private List<LinkedList<Tile>> FilterAllWays(List<LinkedList<Tile>> allWays)
    {
        var realWays = new List<LinkedList<Tile>>();
        foreach (var way in allWays)
        {
            Tile endtile = null;
            foreach (Tile t in way)
            {
                if (t.IsEmpty)
                {
                    endtile = t;
                }
            }

            if (endtile != null)
            {
                realWays.Add(way);
            }
        }

        return realWays;
    }

    /// <summary>
    /// Tells whether occupying playerStart would complete a line. It counts OCCUPIED tiles in the
    /// tile's column, plus one for the tile itself, and compares with height, then does the same
    /// for its row against width. With height 6, five other occupied tiles in the column give 6, so
    /// the result is true.
    /// </summary>
    public bool PlayerMakesFullLine(Tile playerStart)
    {

        int inLineCount = 0;
        foreach (Tile tile in tiles)
        {
            if (tile.X == playerStart.X)
            {
                if (tile.State == TileState.OCCUPIED)
                {
                    inLineCount++;
                }
            }

            if(playerStart.X == tile.X && playerStart.Y == tile.Y)
            {
                inLineCount++;
            }
        }

        if (inLineCount >= height)
        {
            return true;
        }

        inLineCount = 0;
        foreach (Tile tile in tiles)
        {
            if (tile.Y == playerStart.Y)
            {
                if (tile.State == TileState.OCCUPIED)
                {
                    inLineCount++;
                }
            }

            if (playerStart.X == tile.X && playerStart.Y == tile.Y)
            {
                inLineCount++;
            }
        }

        if (inLineCount >= width)
        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// Ignores a row that is already pending. Otherwise it hides movable markers, records the row
    /// as pending and burns its tiles, nearest to the player's X first. index must be a valid row,
    /// because GetTile(0, index) supplies the reference tile for GetRowTiles.
    /// </summary>
    public void BurnRow(int index)
    {
        if (burningRows.Contains(index))
        {
            return;
        }

        ShowMovableTiles(false);
        burningRows.Add(index);

        SoundExtensions.PlayEffect(lineBurnEffect, true);

        Tile sourse = GameController.Instance.GetPlayer();

        List<Tile> sorted = new List<Tile>();
        sorted.AddRange(GetRowTiles(GetTile(0, index)));
        if (sourse != null)
        {
            // List.Sort is not stable, so tiles at equal distance on either side of the player
            // come out in no fixed order; BurnRowTiles handles such pairs.
            sorted.Sort(
                delegate(Tile t1, Tile t2)
                {
                    // explode close tiles first
                    return Mathf.Abs(t1.X - sourse.X).CompareTo(Mathf.Abs(t2.X - sourse.X));
                }
            );
        }

        BurnRowTiles(sorted);
    }

    public void BurnColumn(int index)
    {
        if (burningColumns.Contains(index))
        {
            return;
        }

        ShowMovableTiles(false);
        burningColumns.Add(index);

        SoundExtensions.PlayEffect(lineBurnEffect, true);

        Tile sourse = GameController.Instance.GetPlayer();

        List<Tile> sorted = new List<Tile>();
        sorted.AddRange(GetColumnTiles(GetTile(index, 0)));
        if (sourse != null)
        {
            sorted.Sort(
                delegate(Tile t1, Tile t2)
                {
                    // explode close tiles first
                    return Mathf.Abs(t1.Y - sourse.Y).CompareTo(Mathf.Abs(t2.Y - sourse.Y));
                }
            );
        }
        BurnColumnTiles(sorted);
    }

    /// <summary>
    /// Starts each tile's burn with a delay that grows by 0.06 s from 0. After the first tile, if
    /// the next tile's X is more than one away from the current one, both tiles burn with the same
    /// delay. With the player at X 2 and the order 2,1,3,0,4,5: tile 2 burns at 0, tiles 1 and 3 at
    /// 0.06, tiles 0 and 4 at 0.12, and tile 5 at 0.18.
    /// </summary>
    private void BurnRowTiles(List<Tile> sorted)
    {
        float burnDelay = 0.24f/4;
        float delay = -burnDelay;

        for(int i = 0; i < sorted.Count; i++)
        {
            delay += burnDelay;

            if (i == 0)
            {
                sorted[i].Burn(delay);
            }
            else
            {
                if(i < sorted.Count)
                {
                    sorted[i].Burn(delay);
                }

                if (i+1 < sorted.Count && Mathf.Abs(sorted[i].X - sorted[i+1].X) > 1)
                {
                    i++;
                    sorted[i].Burn(delay);
                }
            }
        }
    }

    /// <summary>
    /// Column version of BurnRowTiles, pairing tiles by Y instead of X.
    /// </summary>
    private void BurnColumnTiles(List<Tile> sorted)
    {
        float burnDelay = 0.24f / 4;
        float delay = -burnDelay;

        for (int i = 0; i < sorted.Count; i++)
        {
            delay += burnDelay;

            if (i == 0)
            {
                sorted[i].Burn(delay);
            }
            else
            {
                if (i < sorted.Count)
                {
                    sorted[i].Burn(delay);
                }

                if (i + 1 < sorted.Count && Mathf.Abs(sorted[i].Y - sorted[i + 1].Y) > 1)
                {
                    i++;
                    sorted[i].Burn(delay);
                }
            }
        }
    }

    /// <summary>
    /// Runs each time a tile finishes burning; once no tile is still burning, the shift of the
    /// pending lines starts.
    /// </summary>
    void OnTileBurned(Tile tile)
    {
        if (!HasBurningTiles())
        {
            StartCoroutine(LinesBurningCoroutine());
        }
    }

    public List<Tile> GetRowTiles(Tile startTile)
    {
        return tiles.FindAll(
                (Tile tile) => {
                    return tile.Y == startTile.Y;
                }
               );
    }

    public List<Tile> GetColumnTiles(Tile startTile)
    {
        return tiles.FindAll(
                (Tile tile) =>
                {
                    return tile.X == startTile.X;
                }
               );
    }

    public Tile GetRandomFreeTile()
    {
        List<Tile> freetiles = tiles.FindAll(
                (Tile tile) =>
                {
                    return tile.State != TileState.OCCUPIED && tile.State != TileState.PLAYER;
                }
               );

        return freetiles.Count > 0 ? freetiles[Random.Range(0, freetiles.Count)] : null;
    }

    public List<Tile> GetFreeTiles()
    {
        return tiles.FindAll(
                (Tile tile) =>
                {
                    return tile.State != TileState.OCCUPIED && tile.State != TileState.PLAYER;
                }
               );
    }

    public Tile GetRandomOccupiedTile()
    {
        List<Tile> occupiedTiles = tiles.FindAll(
                (Tile tile) =>
                {
                    return tile.State == TileState.OCCUPIED;
                }
               );

        return occupiedTiles.Count > 0 ? occupiedTiles[Random.Range(0, occupiedTiles.Count)] : null;
    }

    /// <summary>
    /// Handles at most one pending line from each of four groups, in this order: the lowest pending
    /// row at or above height/2, the lowest column at or above width/2, the highest row below
    /// height/2, then the highest column below width/2. For each line it shifts tiles, waits until
    /// nothing moves, drops the line from its pending list and fires the matching callback. With
    /// height 6, rows 3..5 are searched first and rows 2..0 third.
    /// </summary>
    private IEnumerator LinesBurningCoroutine()
    {
        isCoroutinWorking = true;

        int index = -1;
        for (int i = height / 2; i < height; i++)
        {
            if (burningRows.Contains(i))
            {
                index = i;
                break;
            }
        }

        if (index != -1)
        {
            _BurnRowCallback(index);
        }
        while (HasMovingTiles())
        {
            yield return null;
        }

        if (index != -1)
        {
            burningRows.Remove(index);
            // The flag goes false only when no line of either kind is pending, and the coroutine
            // then ends right after firing the callback.
            if (burningColumns.Count <= 0 && burningRows.Count <= 0)
            {
                isCoroutinWorking = false;
            }
            if (RowBurnedCallback != null) RowBurnedCallback(index);
            if (!isCoroutinWorking) yield break;
        }

        index = -1;
        for (int i = width / 2; i < width; i++)
        {
            if (burningColumns.Contains(i))
            {
                index = i;
                break;
            }
        }
       
        if (index != -1)
        {
            _BurnColumnCallback(index);
        }
        while (HasMovingTiles())
        {
            yield return null;
        }
        
        if (index != -1)
        {
            burningColumns.Remove(index);
            if (burningColumns.Count <= 0 && burningRows.Count <= 0)
            {
                isCoroutinWorking = false;
            }
            if (ColumnBurnedCallback != null) ColumnBurnedCallback(index);
            if (!isCoroutinWorking) yield break;
        }

        index = -1;
        for (int i = height / 2 - 1; i >= 0; i--)
        {
            if (burningRows.Contains(i))
            {
                index = i;
                break;
            }
        }

        if (index != -1)
        {
            _BurnRowCallback(index);
        }
        while (HasMovingTiles())
        {
            yield return null;
        }

        if (index != -1)
        {
            burningRows.Remove(index);
            if (burningColumns.Count <= 0 && burningRows.Count <= 0)
            {
                isCoroutinWorking = false;
            }
            if (RowBurnedCallback != null) RowBurnedCallback(index);
            if (!isCoroutinWorking)
            {
                yield break;
            }
        }

        index = -1;
        for (int i = width / 2 - 1; i >= 0; i--)
        {
            if (burningColumns.Contains(i))
            {
                index = i;
                break;
            }
        }

        if (index != -1)
        {
            _BurnColumnCallback(index);
        }
        while (HasMovingTiles())
        {
            yield return null;
        }

        // Cleared unconditionally at the end of the pass.
        isCoroutinWorking = false;

        if (index != -1)
        {
            burningColumns.Remove(index);
            if (ColumnBurnedCallback != null) ColumnBurnedCallback(index);
        }
    }

    /// <summary>
    /// Shifts tiles into the burned row's place. For a row in the upper half, each column walks
    /// from the top edge down to index. Every tile above the row is passed to Move with the tile
    /// one step closer to the row. The burned row's tile is sent by MoveTileFromTo to coordinate
    /// height-1 with an upward offset of one tile, then refilled through FillLineTile. Rows in the
    /// lower half mirror this toward row 0. With height 6 and index 4, (i,5) is passed to Move with
    /// (i,4), and (i,4) is sent to (i,5).
    /// </summary>
    private void _BurnRowCallback(int index)
    {
        SoundExtensions.PlayEffect(lineShiftEffect, true);

        int inserted = 0;
        if (index >= height / 2)
        {
            for (int i = 0; i < width; i++)
            {
                // Captured before any Move call in this column.
                Vector3 pos = GetTile(i, height - 1).transform.localPosition;

                Tile endTile = null;
                for (int j = height - 1; j >= index; j--)
                {
                    // Only the first pass looks a tile up; later passes reuse the tile that the
                    // previous pass stepped to.
                    endTile = endTile == null ? GetTile(i, j) : endTile;

                    if (j == index)
                    {
                        endTile.MoveTileFromTo(pos, GetTileOffsetY(), i, height - 1);

                        // inserted counts fills across the whole line, so the cap in
                        // RandomLineFill applies per line, not per column.
                        if (FillLineTile(true, endTile, inserted))
                        {
                            inserted++;
                        }
                    }
                    else if (j > index)
                    {
                        Tile nextTile = GetTile(i, j - 1);

                        endTile.Move(nextTile);
                        endTile = nextTile;
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < width; i++)
            {
                Vector3 pos = GetTile(i, 0).transform.localPosition;

                Tile endTile = null;
                for (int j = 0; j <= index; j++)
                {
                    endTile = endTile == null ? GetTile(i, j) : endTile;

                    if (j == index)
                    {
                        endTile.MoveTileFromTo(pos, (-1) * GetTileOffsetY(), i, 0);

                        if (FillLineTile(true, endTile, inserted))
                        {
                            inserted++;
                        }
                    }
                    else if (j < index)
                    {
                        Tile prevTile = GetTile(i, j + 1);

                        endTile.Move(prevTile);
                        endTile = prevTile;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same shift as _BurnRowCallback with the axes swapped. Columns at or right of width/2 shift
    /// from the right edge (width-1), the rest from the left edge (0), with offsets along X.
    /// </summary>
    private void _BurnColumnCallback(int index)
    {
        SoundExtensions.PlayEffect(lineShiftEffect, true);

        int inserted = 0;
        if (index >= width / 2)
        {
            for (int i = 0; i < height; i++)
            {
                Vector3 pos = GetTile(width - 1, i).transform.localPosition;

                Tile endTile = null;
                for (int j = width - 1; j >= index; j--)
                {
                    endTile = endTile == null ? GetTile(j, i) : endTile;

                    if (j == index)
                    {
                        endTile.MoveTileFromTo(pos, GetTileOffsetX(), width - 1, i);

                        if (FillLineTile(false, endTile, inserted))
                        {
                            inserted++;
                        }
                    }
                    else if (j > index)
                    {
                        Tile nextTile = GetTile(j - 1, i);

                        endTile.Move(nextTile);
                        endTile = nextTile;
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < height; i++)
            {
                Vector3 pos = GetTile(0, i).transform.localPosition;

                Tile endTile = null;
                for (int j = 0; j <= index; j++)
                {
                    endTile = endTile == null ? GetTile(j, i) : endTile;

                    if (j == index)
                    {
                        endTile.MoveTileFromTo(pos, (-1) * GetTileOffsetX(), 0, i);

                        if (FillLineTile(false, endTile, inserted))
                        {
                            inserted++;
                        }
                    }
                    else if (j < index)
                    {
                        Tile prevTile = GetTile(j + 1, i);

                        endTile.Move(prevTile);
                        endTile = prevTile;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks the player's tile and hands it to GameController. Free tiles are drawn at random
    /// without repeats until one can make playerMoveTreeDepth moves and would not complete a line
    /// if occupied. If every free tile fails, a random free tile is taken without those checks. If
    /// no free tile exists at all, a random occupied tile is used instead.
    /// </summary>
    public void SetRandomPlayer()
    {
        if(tiles.Count > 0)
        {
            var freeTiles = GetFreeTiles();
            
            Tile playerSpawnTile = null;
            if (freeTiles.Count == 0)
            {
                playerSpawnTile = GetRandomOccupiedTile();
            }
            else
            {
                do
                {
                    if (freeTiles.Count == 0)
                    {
                        playerSpawnTile = GetRandomFreeTile();
                        break;
                    }
                    else
                    {
                        playerSpawnTile = freeTiles[Random.Range(0, freeTiles.Count)];
                        freeTiles.Remove(playerSpawnTile);
                    }
                } while (
                    !PlayerCanMoveASetainAmountOfSteps(
                            playerSpawnTile,
                            GameSettings.Instance.playerMoveTreeDepth,
                            null) 
                            || PlayerMakesFullLine(playerSpawnTile) 
                        );
 
            }

            if (playerSpawnTile == null)
            {
                playerSpawnTile = GetRandomOccupiedTile();
            }

            playerSpawnTile.State = TileState.PLAYER;
            GameController.Instance.SetPlayer(playerSpawnTile);
        }
    }

    /// <summary>
    /// Runs RandomStartFill over every tile in list order and returns how many tiles became
    /// OCCUPIED; the running count feeds the cap in RandomStartFill.
    /// </summary>
    public int SpawnRandomOccupiedOnStart()
    {
        int inserted = 0;

        foreach (Tile tile in tiles)
        {
            if (RandomStartFill(tile, inserted))
            {
                inserted++;
            }
        }

        return inserted;

    }

    /// <summary>
    /// Endless and Timed modes fill recycled line tiles at random; any other mode leaves the choice
    /// to GameController.PrefillLineTile.
    /// </summary>
    private bool FillLineTile(bool row, Tile tile, int inserted)
    {
        GameController gameController = GameController.Instance;
        if(gameController.GetGameMode() == GameController.GameMode.Endless ||
            gameController.GetGameMode() == GameController.GameMode.Timed)
        {
            return RandomLineFill(tile, inserted);
        }
        else
        {
            return gameController.PrefillLineTile(row, tile, inserted);
        }
    }

    /// <summary>
    /// Never fills the player's tile.
    /// </summary>
    private bool RandomLineFill(Tile tile, int inserted)
    {
        if (tile.State == TileState.PLAYER)
        {
            return false;
        }

        float fillPercent = 0f;
        if (GameController.Instance.GetGameMode() == GameController.GameMode.Timed)
        {
            fillPercent = GameSettings.Instance.fillPersentTimed;
        }
        else
        {
            fillPercent = GameSettings.Instance.fillPersentEndless;
        }

        // Caps fills per new line: the (inserted+1)th fill is allowed only while its share of a
        // width-long line stays at or under fillPercent. With width 6 and a setting of 40, fill 1
        // (16.7%) and fill 2 (33.3%) pass, but fill 3 (50%) does not.
        if (fillPercent >= ((float)(inserted + 1) / (float)width) * 100.0f)
        {
            // Random.Range with ints returns 0..99, so a tile is filled with a chance of
            // fillPercent per cent, and never where the player can currently move.
            float filler = Random.Range(0, 100);
            if (filler < fillPercent
                && !GameController.Instance.CanMoveTo(tile))
            {
                tile.State = TileState.OCCUPIED;

                // Disabling the scale tween and setting the scale to one shows the occupied sprite
                // at full size at once.
                tile.occupiedScale.enabled = false;
                tile.occupiedScale.transform.localScale = Vector3.one;
                
                return true;
            }
        }

        // Tiles left unfilled lose any movable marker.
        tile.MarkMovableTile(false);
        return false;
    }

    /// <summary>
    /// Fills a start tile with a chance of fillPercent per cent and skips tiles that would complete
    /// a row or column. The total is capped over the whole grid: with 36 tiles and a setting of 30,
    /// fills stop after 10, since an 11th would make 30.6%.
    /// </summary>
    private bool RandomStartFill(Tile tile, int inserted)
    {
        if (PlayerMakesFullLine(tile))
        {
            return false;
        }

        float fillPercent = 0f;
        if (GameController.Instance.GetGameMode() == GameController.GameMode.Timed)
        {
            fillPercent = GameSettings.Instance.fillStartPersentTimed;
        }
        else
        {
            fillPercent = GameSettings.Instance.fillStartPersentEndless;
        }

        if (fillPercent >= ((float)(inserted + 1) / (float)(width * height)) * 100.0f)
        {
            float filler = Random.Range(0, 100);
            if (filler < fillPercent)
            {
                tile.State = TileState.OCCUPIED;
                
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Chains the three spawn states (free tiles, then occupied tiles, then the player) through
    /// their nextState fields and starts the first. The player state gets no successor.
    /// </summary>
    public void Spawn()
    {
        spawnPlayerState.nextState = null;

        spawnOccupiedTilesState.nextState = spawnPlayerState;

        spawnFreeTilesState.nextState = spawnOccupiedTilesState;
        fsa.SetState(spawnFreeTilesState);
        
    }


    /// <summary>
    /// Runs just this one state; clearing nextState keeps it from continuing into a chain that
    /// Spawn may have set.
    /// </summary>
    public void SpawnFreeTiles()
    {
        spawnFreeTilesState.nextState = null;

        fsa.SetState(spawnFreeTilesState);
      
    }

    public void SpawnOccupiedTiles()
    {
        spawnOccupiedTilesState.nextState = null;

        fsa.SetState(spawnOccupiedTilesState);
    
    }

    public void SpawnPlayer()
    {
        spawnPlayerState.nextState = null;

        fsa.SetState(spawnPlayerState);
    }

    /// <summary>
    /// Calls callback for every tile. With shuffle, the visit order comes from a shuffled copy, so
    /// the board's own list keeps its order.
    /// </summary>
    public void ForeachTile(Callback<Tile> callback, bool shuffle = false)
    {
        var tilesToVisit = tiles;

        if (shuffle)
        {
            tilesToVisit = new List<Tile>(tiles);

            tilesToVisit.Shuffle();
        }

        foreach (var t in tilesToVisit)
        {
            callback(t);
        }
    }

    /// <summary>
    /// Only FREE and MOVABLE tiles are checked for a visible hint.
    /// </summary>
    public bool IsHintVisible()
    {
        foreach (var t in tiles)
        {
            if (t.State == TileState.MOVABLE || t.State == TileState.FREE)
            {
                if (t.IsHintVisible)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Lets GameController show or hide its tutorial hint on every tile.
    /// </summary>
    public void MarkTutorialHint(bool mark)
    {
        foreach (var t in tiles)
        {
            GameController.Instance.ShowTutorialHint(t, mark);
        }
    }
}
