/// <summary>
/// Kinds of player voice line, with Silence as the default value 0.
/// </summary>
public enum VoiceType
{
    Silence,
    JumpSuccess,
    JumpFail,
    Impact,
    ImpaleNonLethal,
    ImpaleLethal,
    ScreamShort,
    ScreamLong
}
