using UnityEngine;

public class Board_SpawnOccupiedTilesState : BaseState
{
    private bool finished;
    private int tweensCount;
    private int occupiedTilesCount;
    private float delay = 0.1f;
    private float duration = 0.3f;

    public override void OnStateStarting(FiniteStateAutomaton fsa)
    {
        base.OnStateStarting(fsa);

        finished = false;
        tweensCount = 0;

        Board board = (Board)fsa.Owner;
        GameController gameController = GameController.Instance;

        if (gameController.GetGameMode() == GameController.GameMode.Tutorial)
        {
            // The tutorial layout stores two numbers per tile, so the tile count is half the array
            // length.
            occupiedTilesCount = TutorialController.startFieldOccupiedTiles.Length / 2;
        }
        else if (gameController.HasStoredGame)
        {
            occupiedTilesCount = gameController.LoadOccupiedTiles();
        }
        else
        {
            occupiedTilesCount = board.SpawnRandomOccupiedOnStart();
        }

        // With nothing to animate no tween callback would ever fire, so the state ends at once.
        if (occupiedTilesCount <= 0)
        {
            finished = true;
            return;
        }

        board.ForeachTile(CreateTween, true);
    }

    private void CreateTween(Tile tile)
    {
        if (tile.State == TileState.OCCUPIED)
        {
            tweensCount++;

            tile.freeCellSprite.gameObject.SetActive(true);
            tile.occupiedScale.transform.localScale = Vector3.zero;

            TweenScale tweenScale = tile.occupiedScale;
            tweenScale.enabled = true;
            // Starts are staggered so the whole wave spans about one duration. Example: with 3
            // tiles, delays are 0.1, 0.2 and 0.3 seconds.
            tweenScale.delay = delay + (tweensCount - 1f) * (duration / occupiedTilesCount);
            // Each finished tween counts down tweensCount; the state ends when it reaches zero.
            tweenScale.SetOnFinished(OnTweenFinished);
            tweenScale.PlayForward();
        }
    }

    private void HideFreeCells(Tile tile)
    {
        if (tile.State == TileState.OCCUPIED)
        {
            tile.freeCellSprite.gameObject.SetActive(false);
        }
    }

    public override StateResult OnStateWorking(FiniteStateAutomaton fsa)
    {
        if (finished)
        {
            return new StateResult(StateResult.Code.RunNewState, nextState);
        }

        return StateResult.KeepCurrentState;
    }

    public override void OnStateFinishing(FiniteStateAutomaton fsa)
    {
        base.OnStateFinishing(fsa);

        Board board = (Board)fsa.Owner;
        // The free-cell sprite was shown only for the spawn animation and is hidden again on
        // leaving.
        board.ForeachTile(HideFreeCells, false);
    }

    private void OnTweenFinished()
    {
        tweensCount--;

        if (tweensCount == 0)
        {
            finished = true;
        }
    }
}
