/*
 * One node of a call tree: a function name with its duration, hit count and start time, plus its
 * child calls. Children starts empty and cannot be replaced from outside, only filled.
 */
using System;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    [Serializable]
    public class Call
    {
        public Call(string functionName, uint duration, uint hits, uint startTime)
        {
            this.FunctionName = functionName;
            this.Duration = duration;
            this.Hits = hits;
            this.StartTime = startTime;

            this.Children = new CallCollection();
        }

        public string FunctionName { get; set; }

        public uint Duration { get; set; }

        public uint Hits { get; set; }

        public uint StartTime { get; set; }

        public CallCollection Children { get; private set; }
    }
}
