/*
 * Turns a stream of call events into a tree of Call nodes, where each event gives a function name,
 * depth, duration, hits and start time. MergeTrace tracks the current node and a stack of its
 * ancestors to climb and descend the tree. AppendChild merges repeated calls to one function under
 * the same parent by summing their hits and duration.
 */
using System.Collections.Generic;
using System.IO;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    public class TraceBuilder
    {
        public Trace Read(Stream stream)
        {
            var trace = new Trace();
            MergeTrace(trace, stream);
            return trace;
        }

        public Call AppendChild(Call call, EventsStream eventsStream)
        {
            var functionName = eventsStream.FunctionName;
            Call lastCall;
            // Children are keyed by function name, so a second call under the same parent updates
            // the existing node and keeps its first start time.
            call.Children.TryGetCall(functionName, out lastCall);
            if (lastCall == null)
            {
                lastCall = new Call(functionName, eventsStream.Duration, eventsStream.Hits, eventsStream.StartTime);
                call.Children.Add(functionName, lastCall);
            }
            else
            {
                lastCall.Hits += eventsStream.Hits;
                lastCall.Duration += eventsStream.Duration;
            }
            return lastCall;
        }

        public void MergeTrace(Trace trace, Stream stream)
        {
            MergeTrace(trace, stream, 0);
        }

        public void MergeTrace(Trace trace, Stream stream, long position)
        {
            // Setting Position needs a seekable stream; reading starts from the given offset.
            stream.Position = position;
            var currentCall = trace.EntryPoint;
            var currentStack = new Stack<Call>();
            var depth = -1;

            var eventsStream = new EventsStream(stream);
            while (eventsStream.MoveNext())
            {
                var newDepth = eventsStream.Depth;
                // Appeler
                if (newDepth > depth)
                {
                    currentStack.Push(currentCall);
                    ++depth;
                    currentCall = AppendChild(currentCall, eventsStream);
                    continue;
                }

                // UnAppeler
                while (depth >= newDepth)
                {
                    // Example, depths 0,1,1: the second depth-1 event pops back to the depth-0
                    // call, so both depth-1 calls land under it.
                    currentCall = currentStack.Pop();
                    --depth;
                }

                currentStack.Push(currentCall);
                ++depth;
                currentCall = AppendChild(currentCall, eventsStream);
            }
        }
    }
}
