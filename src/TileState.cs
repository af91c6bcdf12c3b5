/// <summary>
/// An enum of six tile states; NONE is 0, so a default TileState is NONE.
/// </summary>
public enum TileState
{
    NONE,
    FREE,
    MOVABLE,
    OCCUPIED,
    PLAYER,
    UNAVAILABLE,
}
