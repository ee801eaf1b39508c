/*
 * Maps four types, Level, LevelTile, LevelTile[] and Dictionary<string, byte>, to MessagePack
 * formatter instances. GetFormatter<T> reads a per-type static cache. The cache's static
 * constructor asks the helper once for typeof(T), and the helper looks that type up in a
 * dictionary of small integer keys and builds the matching formatter. Any other type yields null,
 * meaning this resolver does not handle it.
 */
using System;
using MessagePack;

namespace MessagePack.Resolvers
{
    using System;

    public class GeneratedResolver : global::MessagePack.IFormatterResolver
    {
        public static readonly global::MessagePack.IFormatterResolver Instance = new GeneratedResolver();

        /// <summary>
        /// The private constructor makes Instance the only object of this class.
        /// </summary>
        GeneratedResolver()
        {
        }

        public global::MessagePack.Formatters.IMessagePackFormatter<T> GetFormatter<T>()
        {
            return FormatterCache<T>.Formatter;
        }

        static class FormatterCache<T>
        {
            /// <summary>
            /// This stays null when the helper has no entry for T. The static constructor runs once
            /// per T, so each formatter is built at most once per type.
            /// </summary>
            internal static readonly global::MessagePack.Formatters.IMessagePackFormatter<T> Formatter;

            static FormatterCache()
            {
                var f = global::MessagePack.Resolvers.GeneratedResolverGetFormatterHelper.GetFormatter(typeof(T));
                if (f != null)
                {
                    Formatter = (global::MessagePack.Formatters.IMessagePackFormatter<T>)f;
                }
            }
        }
    }
}

namespace MessagePack.Resolvers
{
    using System;
    using MessagePack;

    internal static class GeneratedResolverGetFormatterHelper
    {
        static readonly global::System.Collections.Generic.Dictionary<Type, int> lookup;

        static GeneratedResolverGetFormatterHelper()
        {
            lookup = new global::System.Collections.Generic.Dictionary<Type, int>(4)
            {
                {typeof(global::LevelTile[]), 0 },
                {typeof(global::System.Collections.Generic.Dictionary<string, byte>), 1 },
                {typeof(global::Level), 2 },
                {typeof(global::LevelTile), 3 },
            };
        }

        internal static object GetFormatter(Type t)
        {
            int key;
            // Types missing from the table return null at once. The switch default is reached only
            // if a key is added to the table without a matching case.
            if (!lookup.TryGetValue(t, out key)) return null;

            switch (key)
            {
                case 0: return new MessagePack.Formatters.ArrayFormatter<global::LevelTile>();
                case 1: return new MessagePack.Formatters.DictionaryFormatter<string, byte>();
                case 2: return new MessagePack.Formatters.LevelFormatter();
                case 3: return new MessagePack.Formatters.LevelTileFormatter();
                default: return null;
            }
        }
    }
}
