/// <summary>
/// Ways the player can die; Drowning is the only one declared.
/// </summary>
public enum DeathType
{
    Drowning
}
