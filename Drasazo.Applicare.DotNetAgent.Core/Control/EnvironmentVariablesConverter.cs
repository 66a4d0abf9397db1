using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Drasazo.Applicare.DotNetAgent.Core.Control
{
    /// <summary>
    /// Turns environment dictionaries into "NAME=value" lists for a service's Environment value.
    /// </summary>
    public static class EnvironmentVariablesConverter
    {
        /// <summary>
        /// The current variables with the given ones added, or replacing those of the same name.
        /// A StringDictionary keeps its keys in lower case, so added names are written in upper
        /// case.
        /// </summary>
        public static string[] Merge(StringDictionary current, StringDictionary variables)
        {
            var merged = new List<string>(Exclude(current, variables));
            foreach (DictionaryEntry variable in variables)
            {
                merged.Add(((string)variable.Key).ToUpperInvariant() + "=" + variable.Value);
            }
            return merged.ToArray();
        }

        /// <summary>
        /// The current variables without those named in variables (names compare ignoring case).
        /// </summary>
        public static string[] Exclude(StringDictionary current, StringDictionary variables)
        {
            var excluded = new List<string>();
            foreach (DictionaryEntry variable in current)
            {
                if (!variables.ContainsKey((string)variable.Key))
                {
                    excluded.Add(variable.Key + "=" + variable.Value);
                }
            }
            return excluded.ToArray();
        }
    }
}
