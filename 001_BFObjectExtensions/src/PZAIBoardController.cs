using UnityEngine;

/// <summary>
/// The board subclass that PZTutorialController falls back to when its object has no plain
/// board; its behaviour comes with the board issue.
/// </summary>
public class PZAIBoardController : PZBoardController {
}
