/*
 * Evaluates flag expressions stored as strings in map data, and resolves them into flags to set.
 * FlagCheck reads session flags through a left-to-right chain of binary operators with no
 * precedence, where a leading ! negates a single flag. GetFlagsToSet and ResolveFlagGroup instead
 * turn an expression into flag names with target states. From each || group they pick one option
 * at random, and a leading ! flips the state.
 */
using System.Text.RegularExpressions;
namespace Celeste.Mod.ReflectingPool.Utils {
    public static class FlagHelper {
        /// <summary>
        /// The capturing group keeps each operator in Split's output, so the parts alternate
        /// operand, operator, operand. The longer forms such as !|| are listed first so they aren't
        /// matched as || alone.
        /// </summary>
        private static readonly Regex LogicSplitRegex = new Regex(@"(!\|\||!&&|\|\||&&|!\^|\^|,)", RegexOptions.Compiled);
        public static bool FlagCheck(this Level level, string flags) => FlagCheck(level.Session, flags);
        public static bool FlagCheck(this Session session, string flags) {
            if (string.IsNullOrWhiteSpace(flags)) {
                return true;
            }

            // With no operator character, the whole string is a single flag and the regex is
            // skipped.
            if (!(flags.Contains('|') || flags.Contains('&') || flags.Contains('^') || flags.Contains(','))) {
                return SingleFlagCheck(session, flags);
            }

            var parts = LogicSplitRegex.Split(flags);
            if (parts.Length == 0) {
                return true;
            }

            // Evaluation runs strictly left to right, so "a||b&&c" means (a||b)&&c; with a true
            // and c false it gives false.
            bool result = SingleFlagCheck(session, parts[0]);

            // Steps two at a time over operator and operand. A trailing operator pairs with an
            // empty operand, which counts as true, so "a&&" gives just a.
            for (int i = 1; i < parts.Length - 1; i += 2) {
                string op = parts[i].Trim();
                bool next = SingleFlagCheck(session, parts[i + 1]);

                result = op switch {
                    "||" => result || next,
                    "&&" => result && next,
                    "," => result && next,
                    "!||" => !(result || next),
                    "!&&" => !(result && next),
                    "^" => result ^ next,
                    "!^" => result == next,
                    _ => next
                };
            }

            return result;
        }

        private static bool SingleFlagCheck(Session session, string flag) {
            flag = flag.Trim();
            // An empty operand counts as true, so stray separators don't fail the check.
            if (string.IsNullOrEmpty(flag)) return true;

            if (flag.StartsWith('!')) {
                string key = flag[1..].Trim();
                return !session.GetFlag(key);
            }

            return session.GetFlag(flag);
        }

        public static List<KeyValuePair<string, bool>> GetFlagsToSet(string flags, bool baseState) {
            var results = new List<KeyValuePair<string, bool>>();
            if (string.IsNullOrWhiteSpace(flags))
                return results;

            // Splits only on && and commas, and each piece is resolved on its own. For example,
            // "a,!b" with baseState true gives a=true and b=false.
            string[] andGroups = Regex.Split(flags, @"&&|,");
            foreach (string group in andGroups) {
                var result = ResolveSingleExpression(group, baseState);
                if (result.HasValue)
                    results.Add(result.Value);
            }
            return results;
        }
        
        private static KeyValuePair<string, bool>? ResolveSingleExpression(string expression, bool baseState, Dictionary<string, string> choiceMemory = null) {
            string trimmed = expression.Trim();
            if (string.IsNullOrEmpty(trimmed))
                return null;

            string[] orOptions = Regex.Split(trimmed, @"\|\|");
            string chosen;

            // With several || options, one is picked at random, so "a||b" sets either a or b. When
            // a choiceMemory is passed, the same option text reuses its first pick.
            if (orOptions.Length == 1) {
                chosen = orOptions[0].Trim();
            } else {
                var normalizedOptions = new string[orOptions.Length];
                for (int i = 0; i < orOptions.Length; i++)
                    normalizedOptions[i] = orOptions[i].Trim();

                // The key is built from the trimmed options, so "a || b" and "a||b" share one
                // remembered choice.
                string memoryKey = string.Join("||", normalizedOptions);

                if (choiceMemory != null && choiceMemory.TryGetValue(memoryKey, out var rememberedChoice)) {
                    chosen = rememberedChoice;
                } else {
                    chosen = RandomHelper.Choose(orOptions).Trim();
                    if (choiceMemory != null)
                        choiceMemory[memoryKey] = chosen;
                }
            }

            if (string.IsNullOrEmpty(chosen))
                return null;

            bool flagState = baseState;

            if (chosen.StartsWith('!')) {
                flagState = !baseState;
                chosen = chosen[1..].Trim();
            }

            // A lone ! names no flag and is dropped.
            if (string.IsNullOrEmpty(chosen))
                return null;

            return new KeyValuePair<string, bool>(chosen, flagState);
        }

        public static List<KeyValuePair<string, bool>> ResolveFlagGroup(string group, bool baseState, Dictionary<string, string> choiceMemory = null) {
            var results = new List<KeyValuePair<string, bool>>();
            if (string.IsNullOrWhiteSpace(group))
                return results;

            // Unlike GetFlagsToSet, only && separates parts here, so a comma stays part of the
            // flag name.
            string[] andSplit = Regex.Split(group, @"&&");
            foreach (string part in andSplit) {
                var result = ResolveSingleExpression(part, baseState, choiceMemory);
                if (result.HasValue)
                    results.Add(result.Value);
            }

            return results;
        }
    }
}
