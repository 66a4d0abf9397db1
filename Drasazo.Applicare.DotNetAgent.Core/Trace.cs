/*
 * Wraps a call tree whose root entry point is a nameless placeholder. Hits and Duration come from
 * the root's first child, and enumerating the trace yields that child's own children, so all three
 * need the entry point to have at least one child, since First throws on an empty sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    [Serializable]
    public class Trace : IEnumerable<Call>
    {
        public Trace()
        {
            this.EntryPoint = new Call(null, 0, 0, 0);
        }
        internal Call EntryPoint { get; private set; }

        private Call FirstChild { get { return this.EntryPoint.Children.First(); } }

        public uint Hits { get { return this.FirstChild.Hits; } }

        public Guid TraceId { get; private set; }

        public uint StartTime { get; private set; }

        public uint Duration { get { return this.FirstChild.Duration; } }
        public IEnumerator<Call> GetEnumerator()
        {
            return this.FirstChild.Children.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
