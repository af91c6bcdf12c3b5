/*
 * A Popup subtype that adds no members of its own.
 */
using UnityEngine;

public class BlockerPopup : Popup {

}
