using UnityEngine;

/// <summary>
/// The board subclass that PZTutorialController falls back to when its object has no plain
/// board.
/// </summary>
public class PZAIBoardController : PZBoardController {
}
