/// <summary>
/// In the index order of InputMenus' actions.
/// </summary>
public enum MenuAction
{
    A,
    B,
    X,
    Y,
    Left,
    Right,
    Up,
    Down,
    Start
}
