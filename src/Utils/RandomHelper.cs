/*
 * Random helpers built on Monocle's shared Calc.Random, so their results follow whatever seed that
 * generator holds. They cover direction vectors, uniform and weighted picks from lists, in-place
 * shuffling, percent rolls, random signs and points inside a circle. For null or empty lists, the
 * pickers return the type's default instead of throwing.
 */
namespace Celeste.Mod.ReflectingPool.Utils;

public static class RandomHelper {
    public static Vector2 RandomDir(float length) {
        float angle = Calc.NextAngle(Calc.Random);
        return Calc.AngleToVector(angle, length);
    }

    public static Vector2 RandomDir(float minLength, float maxLength) {
        float length = Calc.Range(Calc.Random, minLength, maxLength);
        float angle = Calc.NextAngle(Calc.Random);
        return Calc.AngleToVector(angle, length);
    }

    public static T Choose<T>(IList<T> list) {
        if (list == null || list.Count == 0) {
            return default;
        }

        int index = Calc.Random.Next(list.Count);
        return list[index];
    }

    public static T ChooseExcluding<T>(IList<T> list, T excluding) {
        if (list == null || list.Count == 0)
            return default;

        // A single item is returned even if it equals the excluded value.
        if (list.Count == 1)
            return list[0];

        bool hasOther = false;
        foreach (T item in list) {
            if (!EqualityComparer<T>.Default.Equals(item, excluding)) {
                hasOther = true;
                break;
            }
        }
        // When every item equals the excluded value, the first item is returned, so the retry loop
        // below can't spin forever.
        if (!hasOther)
            return list[0];

        T chosen;
        do {
            chosen = Choose(list);
        } while (EqualityComparer<T>.Default.Equals(chosen, excluding));

        return chosen;
    }

    public static T ChooseWeighted<T>(IList<T> items, IList<float> weights) {
        if (items == null || weights == null || items.Count == 0 || items.Count != weights.Count)
            return default;

        float totalWeight = 0f;
        // Negative weights count as zero. For weights 2,-1,3 the total is 5, and the second item
        // is never picked.
        foreach (float w in weights) totalWeight += Math.Max(0f, w);

        if (totalWeight <= 0f)
            return Choose(items);

        float roll = Calc.NextFloat(Calc.Random, totalWeight);

        float cumulative = 0f;
        for (int i = 0; i < items.Count; i++) {
            cumulative += Math.Max(0f, weights[i]);
            if (roll < cumulative) return items[i];
        }

        // Reached only if rounding leaves roll at or above the final cumulative sum.
        return items[items.Count - 1];
    }

    public static void Shuffle<T>(IList<T> list) {
        if (list == null) return;
        // Fisher–Yates: each position, working from the end, swaps with a random index at or
        // before it, so every order is equally likely.
        for (int i = list.Count - 1; i > 0; i--) {
            int j = Calc.Random.Next(i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    public static bool Chance(float percentChance) {
        // percentChance uses a 0 to 100 scale; 25 passes about a quarter of the time.
        return Calc.NextFloat(Calc.Random, 100f) < percentChance;
    }

    public static int RandomSign() {
        return Calc.Random.Next(2) != 0 ? 1 : -1;
    }

    public static Vector2 RandomPointInCircle(float radius) {
        // The square root spreads points evenly by area; without it, points would bunch near the
        // center.
        float r = radius * MathF.Sqrt(Calc.NextFloat(Calc.Random));
        return Calc.AngleToVector(Calc.NextAngle(Calc.Random), r);
    }
}
