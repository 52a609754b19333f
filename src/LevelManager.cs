/// <summary>
/// Static table of level data indexed by level number: entry 0 stands for the menu, and levels 1 to
/// 40 form four worlds of ten. GameManager reads each level's goal time and badge requirement from
/// it, and GetLevelWorld maps a level number to its world.
/// </summary>
public static class LevelManager {
    public static Level[] Levels = {
        new Level(0, -1, 0), // Menu

        //World 1
        new Level(1, 3000, 0),
        new Level(2, 4000, 1),
        new Level(3, 7000, 2),
        new Level(4, 11000, 3),
        new Level(5, 10000, 4),
        new Level(6, 18000, 5),
        new Level(7, 17000, 6),
        new Level(8, 16000, 7),
        new Level(9, 17000, 9),
        new Level(10, 24000, 11),

        //World 2
        new Level(11, 12000, 12),
        new Level(12, 25000, 13),
        new Level(13, 26000, 15),
        new Level(14, 23000, 16),
        new Level(15, 49000, 17),
        new Level(16, 28000, 19),
        new Level(17, 31000, 21),
        new Level(18, 19000, 22),
        new Level(19, 40000, 25),
        new Level(20, 57000, 26),

        // World 3
        new Level(21, 14000, 30),
        new Level(22, 33000, 31),
        new Level(23, 30000, 32),
        new Level(24, 38000, 35),
        new Level(25, 28000, 36),
        new Level(26, 35000, 38),
        new Level(27, 43000, 40),
        new Level(28, 32000, 41),
        new Level(29, 27000, 42),
        new Level(30, 55000, 45),

        //World 4
        new Level(31, 14000, 50),
        new Level(32, 33000, 51),
        new Level(33, 30000, 52),
        new Level(34, 38000, 55),
        new Level(35, 28000, 56),
        new Level(36, 35000, 58),
        new Level(37, 43000, 60),
        new Level(38, 32000, 61),
        new Level(39, 27000, 62),
        new Level(40, 55000, 65)
    };

    ///<Summary>
    /// Gives you the world tier based off of the level number.
    ///</Summary>
    public static int GetLevelWorld(int levelIndex) {
        // Integer division groups ten levels per world: level 10 gives 9/10+1 = 1 and level 11
        // gives 10/10+1 = 2; level 0 gives 1 because -1/10 truncates to 0.
        return (levelIndex - 1) / 10 + 1;
    }
}
