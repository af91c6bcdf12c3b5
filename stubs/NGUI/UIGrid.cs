// Stand-in for NGUI's UIGrid (NGUI is not shipped): the game only holds a reference to one
// (BottomPanelController.grid); nothing is laid out without a screen.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
}
