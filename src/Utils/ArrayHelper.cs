/*
 * Parses comma-separated map attributes into int arrays, float arrays or a min/max range. Anything
 * missing or unparseable is replaced by a default instead of throwing.
 */
namespace Celeste.Mod.ReflectingPool.Utils {
    internal static class ArrayHelper {
        public static int[] ParseIntArray(string data, int defaultVal) {
            // An empty string gives a one-element array holding the default. Each unparseable
            // piece becomes the default, so "3,x,5" with default 0 gives [3,0,5].
            return !string.IsNullOrEmpty(data)
                ? data.Split(',').Select(s => int.TryParse(s.Trim(), out int val) ? val : defaultVal).ToArray()
                : [defaultVal];
        }

        public static float[] ParseFloatArray(string data, float defaultVal) {
            return !string.IsNullOrEmpty(data)
                ? data.Split(',').Select(s => float.TryParse(s.Trim(), out float val) ? val : defaultVal).ToArray()
                : [defaultVal];
        }

        /// <summary>
        /// One number sets both ends, so "2" gives (2,2) and "2,7" gives (2,7). A bad second part
        /// keeps max equal to min, and a bad first part leaves min at the default.
        /// </summary>
        public static Vector2 ParseRange(string input, float defaultVal) {
            if (string.IsNullOrWhiteSpace(input))
                return new Vector2(defaultVal, defaultVal);

            string[] parts = input.Split(',');
            float min = defaultVal, max = defaultVal;

            if (parts.Length > 0 && float.TryParse(parts[0].Trim(), out float minTemp))
                min = max = minTemp;
            if (parts.Length > 1 && float.TryParse(parts[1].Trim(), out float maxTemp))
                max = maxTemp;

            return new Vector2(min, max);
        }
    }
}
