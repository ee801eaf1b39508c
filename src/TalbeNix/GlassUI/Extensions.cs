/*
 * Picks a uniformly random element of a sequence with Unity's integer Random.Range, whose upper
 * bound is exclusive, and returns default for null or empty input.
 */
using System.Collections.Generic;
using System.Linq;

namespace TalbeNix.GlassUI
{
    public static class Extensions
    {
        public static T GetRandomElement<T>(this IEnumerable<T> elements)
        {
            if (elements == null) return default;
            if (elements.Count() == 0) return default;

            return elements.ElementAt(UnityEngine.Random.Range(0, elements.Count()));
        }
    }
}
