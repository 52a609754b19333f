/// <summary>
/// Music tracks; each value is its emitter's index in MusicManager, the worlds by their number.
/// </summary>
public enum Music
{
    Menu = 0,
    World1,
    World2,
    World3,
    World4
}
