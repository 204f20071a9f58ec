/// <summary>
/// What the Region scene is doing; GameManager.State holds it and raises StateChanged on change.
/// </summary>
public enum GameState
{
    Loading,
    Playing,
    Menu,
    Dialogue,
    Cutscene,
    Transition
}
