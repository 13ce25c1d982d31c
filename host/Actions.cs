// The input script: one action a line, "AT VERB ARGS", AT in seconds of the run's clock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Host
{
    public static class Actions
    {
        public class Action
        {
            public float At;
            public string Verb;
            public string[] Args = new string[0];
            public Action<Action> Run;
            /// <summary>
            /// Arguments are read with the invariant culture, so "0.5" is valid and "0,5" is not. A
            /// missing or malformed argument throws.
            /// </summary>
            public float Float(int i) => float.Parse(Args[i], CultureInfo.InvariantCulture);
        }

        public static List<Action> Parse(IEnumerable<string> lines)
        {
            var list = new List<Action>();
            foreach (var raw in lines)
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                // Null separators split on any whitespace, and empty entries are dropped, so runs
                // of spaces or tabs count as one break.
                var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                // A line needs at least a time and a verb. One bad line stops the whole parse
                // instead of being skipped.
                if (parts.Length < 2 || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var at))
                    throw new FormatException("input line is not 'AT VERB ARGS': " + line);
                list.Add(new Action { At = at, Verb = parts[1], Args = parts.Skip(2).ToArray() });
            }
            return list;
        }
    }
}
