/// <summary>
/// Holds a level's number, its goal time in milliseconds and its badge requirement, all set by the
/// one constructor.
/// </summary>
public struct Level
{
    public int Number;
    public int Goal_Time_ms;
    public int BadgeRequirement;

    public Level(int levelNumber, int GoalTime_ms, int Badge_requirement)
      {
        Number = levelNumber;
        Goal_Time_ms = GoalTime_ms;
        BadgeRequirement = Badge_requirement;
      }
}
