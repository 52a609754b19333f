/*
 * Formats a millisecond count as a minutes, seconds and hundredths stopwatch string.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Assets.Scripts
{
    static class TimeConverter
    {
        public static string ConvertMillisecondsToStopwatchString(int ms)
        {

            int ms_minutes = (int)(ms / 1000f / 60f);
            int ms_seconds = (int)(ms / 1000f % 60f);
            // Drops the last millisecond digit to leave hundredths, so 75430 ms gives 1, 15 and
            // 43, printed as "01:15:43".
            int ms_hundreths = ms % 1000 / 10;

            return string.Format("{0:00}:{1:00}:{2:00}", ms_minutes, ms_seconds, ms_hundreths);
        }
    }
}
