// Stand-in for UnityEngine.Random (Unity's global random number source).
namespace UnityEngine {
    public static class Random {
        static System.Random rng = new System.Random();

        // Int range excludes max; min is returned when they are equal; the ends are swapped when min > max.
        public static int Range(int minInclusive, int maxExclusive) {
            if (minInclusive > maxExclusive) { int t = minInclusive; minInclusive = maxExclusive; maxExclusive = t; }
            if (minInclusive == maxExclusive) return minInclusive;
            return rng.Next(minInclusive, maxExclusive);
        }
    }
}
