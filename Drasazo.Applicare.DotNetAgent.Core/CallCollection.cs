/*
 * Keyed store of Call objects by function name that enumerates its values. Add throws on a
 * duplicate name, so TryGetCall is the way to look before adding.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    [Serializable]
    public class CallCollection : IEnumerable<Call>
    {
        readonly IDictionary<string, Call> _calls = new Dictionary<string, Call>();

        public CallCollection()
        {
        }

        public bool TryGetCall(string functionName, out Call call)
        {
            return _calls.TryGetValue(functionName, out call);
        }

        public void Add(string functionName, Call call)
        {
            _calls.Add(functionName, call);
        }

		public IEnumerator<Call> GetEnumerator()
        {
			return _calls.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
