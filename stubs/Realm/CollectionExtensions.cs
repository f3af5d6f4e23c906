// Stand-in for Realm's query extensions: Filter with the Realm Query Language subset the app uses, and change
// notifications.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Realms
{
    /// <summary>
    /// Only the list members are here; Realm's IRealmCollection also has members such as IsValid,
    /// Realm and SubscribeForNotifications, which this interface lacks.
    /// </summary>
    public interface IRealmCollection<out T> : IReadOnlyList<T>
    {
    }

    /// <summary>
    /// Unlike Realm's ChangeSet, this one carries no inserted, deleted or modified indices, so a
    /// callback cannot tell what changed, only that a write happened.
    /// </summary>
    public class ChangeSet
    {
        internal ChangeSet()
        {
        }
    }

    public delegate void NotificationCallbackDelegate<in T>(IRealmCollection<T> sender, ChangeSet changes);

    public static class CollectionExtensions
    {
        /// <summary>
        /// Calls back now and after each committed write, with the collection as it then is.
        /// </summary>
        public static IDisposable SubscribeForNotifications<T>(this IQueryable<T> query, NotificationCallbackDelegate<T> callback)
        {
            // The first callback runs synchronously inside this call, with a null change set and a
            // copied list of the results at that moment. Realm delivers the first notification
            // asynchronously and passes the live collection as sender.
            callback(new Snapshot<T>(query.ToList()), null);
            return RealmStore.Subscribe(() => callback(new Snapshot<T>(query.ToList()), new ChangeSet()));
        }

        /// <summary>
        /// Filters with a Realm Query Language predicate: key paths, == != &lt; &lt;= &gt; &gt;=, literals, $n arguments,
        /// @count, @links, SUBQUERY, TRUEPREDICATE, and trailing SORT, DISTINCT and LIMIT.
        /// </summary>
        public static IQueryable<T> Filter<T>(this IQueryable<T> query, string predicate, params RealmValue[] arguments)
        {
            // The predicate is evaluated in memory each time the result is enumerated. A key path
            // naming a property the model lacks therefore throws ArgumentException only at
            // enumeration, whereas Realm rejects it when Filter is called.
            var parsed = new RqlParser(predicate, arguments.Select(a => a.Value).ToArray()).ParseQuery();
            return RealmQuery<T>.Of(new Deferred<T>(() => parsed.Apply(query.AsEnumerable().Cast<object>()).Cast<T>(), query));
        }

        private sealed class Deferred<T> : IEnumerable<T>
        {
            private readonly Func<IEnumerable<T>> run;
            private readonly object source;

            public Deferred(Func<IEnumerable<T>> run, object source)
            {
                this.run = run;
                this.source = source;
            }

            public IEnumerator<T> GetEnumerator() => run().ToList().GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        private sealed class Snapshot<T> : IRealmCollection<T>
        {
            private readonly List<T> items;

            public Snapshot(List<T> items) => this.items = items;

            public T this[int index] => items[index];

            public int Count => items.Count;

            public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    internal sealed class RqlQuery
    {
        public Func<object, Dictionary<string, object>, bool> Predicate;
        public List<(string path, bool descending)> Sort = new List<(string, bool)>();
        public List<string> Distinct = new List<string>();
        public int? Limit;

        public IEnumerable<object> Apply(IEnumerable<object> source)
        {
            var result = source.Where(o => Predicate(o, new Dictionary<string, object>()));
            // Sort, distinct and limit always run in this fixed order, whatever order the clauses
            // had in the predicate. Realm applies them in the order written, so 'TRUEPREDICATE
            // LIMIT(5) SORT(Age ASC)' gives different results here.
            if (Sort.Count > 0)
            {
                IOrderedEnumerable<object> ordered = null;
                foreach (var (path, descending) in Sort)
                {
                    Func<object, object> key = o => RqlParser.Resolve(o, path.Split('.'), new Dictionary<string, object>()).FirstOrDefault();
                    ordered = ordered == null
                        ? (descending ? result.OrderByDescending(key, RqlParser.Comparer) : result.OrderBy(key, RqlParser.Comparer))
                        : (descending ? ordered.ThenByDescending(key, RqlParser.Comparer) : ordered.ThenBy(key, RqlParser.Comparer));
                }
                result = ordered;
            }

            if (Distinct.Count > 0)
            {
                var seen = new HashSet<string>();
                var distinct = result;
                result = distinct.Where(o => seen.Add(string.Join("\u0001", Distinct.Select(p =>
                    Convert.ToString(RqlParser.Resolve(o, p.Split('.'), new Dictionary<string, object>()).FirstOrDefault(), CultureInfo.InvariantCulture)))));
            }

            if (Limit is { } limit) result = result.Take(limit);
            return result;
        }
    }

    internal sealed class RqlParser
    {
        private readonly string text;
        private readonly object[] arguments;
        private int pos;

        public RqlParser(string text, object[] arguments)
        {
            this.text = text;
            this.arguments = arguments;
        }

        public static readonly IComparer<object> Comparer = Comparer<object>.Create((a, b) => Compare(a, b) ?? 0);

        public RqlQuery ParseQuery()
        {
            var query = new RqlQuery { Predicate = ParseOr() };
            while (true)
            {
                SkipSpace();
                if (TryWord("SORT"))
                {
                    Expect('(');
                    do
                    {
                        var path = ReadPath();
                        var descending = TryWord("DESC") || TryWord("DESCENDING");
                        if (!descending) _ = TryWord("ASC") || TryWord("ASCENDING");
                        query.Sort.Add((path, descending));
                    } while (TryChar(','));
                    Expect(')');
                }
                else if (TryWord("DISTINCT"))
                {
                    Expect('(');
                    do query.Distinct.Add(ReadPath()); while (TryChar(','));
                    Expect(')');
                }
                else if (TryWord("LIMIT"))
                {
                    Expect('(');
                    query.Limit = int.Parse(ReadWhile(char.IsDigit), CultureInfo.InvariantCulture);
                    Expect(')');
                }
                else break;
            }

            SkipSpace();
            if (pos < text.Length) throw Error("unexpected text");
            return query;
        }

        private Func<object, Dictionary<string, object>, bool> ParseOr()
        {
            var left = ParseAnd();
            while (TrySymbol("||") || TryWord("OR"))
            {
                var l = left;
                var r = ParseAnd();
                left = (o, v) => l(o, v) || r(o, v);
            }
            return left;
        }

        private Func<object, Dictionary<string, object>, bool> ParseAnd()
        {
            var left = ParseNot();
            while (TrySymbol("&&") || TryWord("AND"))
            {
                var l = left;
                var r = ParseNot();
                left = (o, v) => l(o, v) && r(o, v);
            }
            return left;
        }

        private Func<object, Dictionary<string, object>, bool> ParseNot()
        {
            if (TryWord("NOT") || (Peek() == '!' && PeekAt(1) != '=' && TryChar('!')))
            {
                var inner = ParseNot();
                return (o, v) => !inner(o, v);
            }

            if (TryChar('('))
            {
                var inner = ParseOr();
                Expect(')');
                return inner;
            }

            if (TryWord("TRUEPREDICATE")) return (o, v) => true;
            if (TryWord("FALSEPREDICATE")) return (o, v) => false;

            var left = ParseOperand();
            SkipSpace();
            string op = null;
            foreach (var candidate in new[] { "==", "!=", "<=", ">=", "<", ">", "=" })
            {
                if (TrySymbol(candidate))
                {
                    op = candidate;
                    break;
                }
            }
            // Only these symbolic comparisons are known. Realm Query Language operators such as
            // CONTAINS, BEGINSWITH, LIKE, IN and BETWEEN, and the ANY, ALL and NONE prefixes, end
            // here with a FormatException instead of being evaluated as in Realm.
            if (op == null) throw Error("comparison operator expected");
            var right = ParseOperand();
            return (o, v) =>
            {
                var rightValues = right(o, v).ToList();
                return left(o, v).Any(lv => rightValues.Any(rv => Test(lv, op, rv)));
            };
        }

        private static bool Test(object left, string op, object right)
        {
            var c = Compare(left, right);
            return op switch
            {
                "==" or "=" => c == 0,
                "!=" => c != 0,
                "<" => c < 0,
                "<=" => c <= 0,
                ">" => c > 0,
                ">=" => c >= 0,
                _ => false
            };
        }

        /// <summary>
        /// Compares numbers as numbers, dates as dates, and the rest by equality; null for values that do not order.
        /// </summary>
        public static int? Compare(object a, object b)
        {
            if (a == null || b == null) return a == null && b == null ? 0 : a == null ? -1 : 1;
            if (a is Enum) a = Convert.ToInt64(a);
            if (b is Enum) b = Convert.ToInt64(b);
            if (IsNumber(a) && IsNumber(b)) return Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture));
            if (a is DateTimeOffset da && b is DateTimeOffset db) return da.CompareTo(db);
            if (a is string sa && b is string sb) return string.CompareOrdinal(sa, sb);
            if (a is bool ba && b is bool bb) return ba.CompareTo(bb);
            return Equals(a, b) ? 0 : (int?)1;
        }

        private static bool IsNumber(object o) => o is byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal;

        private Func<object, Dictionary<string, object>, IEnumerable<object>> ParseOperand()
        {
            SkipSpace();
            var c = Peek();
            if (c == '\'' || c == '"')
            {
                var s = ReadString();
                return (o, v) => new object[] { s };
            }

            if (c == '$' && char.IsDigit(PeekAt(1)))
            {
                pos++;
                var index = int.Parse(ReadWhile(char.IsDigit), CultureInfo.InvariantCulture);
                var value = arguments[index];
                return (o, v) => new[] { value };
            }

            if (char.IsDigit(c) || c == '-')
            {
                var number = decimal.Parse(ReadWhile(ch => char.IsDigit(ch) || ch == '.' || ch == '-'), CultureInfo.InvariantCulture);
                return (o, v) => new object[] { number };
            }

            if (TryWord("true")) return (o, v) => new object[] { true };
            if (TryWord("false")) return (o, v) => new object[] { false };
            if (TryWord("null") || TryWord("nil")) return (o, v) => new object[] { null };

            if (TryWord("SUBQUERY"))
            {
                Expect('(');
                var collection = ReadPath();
                Expect(',');
                SkipSpace();
                var variable = ReadPath();
                Expect(',');
                var inner = ParseOr();
                Expect(')');
                if (!TrySymbol(".@count")) throw Error("SUBQUERY must be followed by .@count");
                return (o, v) =>
                {
                    var count = Resolve(o, collection.Split('.'), v).Count(item =>
                    {
                        var scope = new Dictionary<string, object>(v) { [variable] = item };
                        return inner(item, scope);
                    });
                    return new object[] { count };
                };
            }

            var path = ReadPath();
            return (o, v) => Resolve(o, path.Split('.'), v);
        }

        /// <summary>
        /// The values a key path reaches from an object, through links (null ends the path) and lists (each item).
        /// </summary>
        public static IEnumerable<object> Resolve(object root, string[] parts, Dictionary<string, object> variables)
        {
            IEnumerable<object> current = new[] { root };
            for (var i = 0; i < parts.Length; i++)
            {
                var part = parts[i];
                if (i == 0 && part.StartsWith("$", StringComparison.Ordinal))
                {
                    current = new[] { variables.GetValueOrDefault(part) };
                    continue;
                }

                if (part == "@count")
                {
                    var list = current.ToList();
                    return new object[] { list.Count == 1 && list[0] is IEnumerable e && list[0] is not string ? e.Cast<object>().Count() : list.Count(x => x != null) };
                }

                if (part == "@links")
                {
                    var className = parts[i + 1];
                    var property = parts[i + 2];
                    i += 2;
                    current = current.OfType<RealmObjectBase>().SelectMany(o =>
                    {
                        var sourceType = o.store?.Types.FirstOrDefault(t => t.Name == className);
                        return sourceType == null ? Enumerable.Empty<object>() : o.store.Referrers(o, sourceType, property);
                    }).ToList();
                    if (i + 1 < parts.Length && parts[i + 1] == "@count") return new object[] { current.Count() };
                    continue;
                }

                current = current.SelectMany(o =>
                {
                    if (o == null) return new object[] { null };
                    var value = o.GetType().GetProperty(part, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(o)
                                ?? (o.GetType().GetProperty(part, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) == null
                                    ? throw new ArgumentException($"'{o.GetType().Name}' has no property '{part}'")
                                    : null);
                    if (i + 1 < parts.Length && parts[i + 1] == "@count" && value is IEnumerable single && value is not string) return new object[] { single };
                    return value is IEnumerable items && value is not string ? items.Cast<object>() : new[] { value };
                }).ToList();
            }

            return current;
        }

        private string ReadPath()
        {
            SkipSpace();
            var start = pos;
            while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] is '_' or '.' or '@' or '$'))
            {
                pos++;
            }
            if (pos == start) throw Error("key path expected");
            return text.Substring(start, pos - start);
        }

        private string ReadString()
        {
            var quote = text[pos++];
            var start = pos;
            while (pos < text.Length && text[pos] != quote) pos++;
            var s = text.Substring(start, pos - start);
            Expect(quote);
            return s;
        }

        private string ReadWhile(Func<char, bool> accept)
        {
            SkipSpace();
            var start = pos;
            while (pos < text.Length && accept(text[pos])) pos++;
            return text.Substring(start, pos - start);
        }

        private void SkipSpace()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
        }

        private char Peek() => pos < text.Length ? text[pos] : '\0';

        private char PeekAt(int offset) => pos + offset < text.Length ? text[pos + offset] : '\0';

        private bool TryChar(char c)
        {
            SkipSpace();
            if (Peek() != c) return false;
            pos++;
            return true;
        }

        private void Expect(char c)
        {
            if (!TryChar(c)) throw Error($"'{c}' expected");
        }

        private bool TrySymbol(string symbol)
        {
            SkipSpace();
            if (string.CompareOrdinal(text, pos, symbol, 0, symbol.Length) != 0) return false;
            pos += symbol.Length;
            return true;
        }

        private bool TryWord(string word)
        {
            SkipSpace();
            if (string.Compare(text, pos, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) != 0) return false;
            var end = pos + word.Length;
            if (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_')) return false;
            pos = end;
            return true;
        }

        private FormatException Error(string message) => new FormatException($"Invalid predicate '{text}' at {pos}: {message}");
    }
}
