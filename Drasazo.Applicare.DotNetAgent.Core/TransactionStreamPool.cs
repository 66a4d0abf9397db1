/*
 * Owns a fixed set of transaction streams for one process. The constructor creates StreamsCount
 * streams, all sharing the same process id and processor, and Dispose tears them all down.
 */
using System.Collections.Generic;
using System;
using Drasazo.Applicare.DotNetAgent.Core;
using log4net;
namespace Drasazo.Applicare.DotNetAgent.Core
{
    public class TransactionStreamPool : IDisposable
    {
        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(TransactionStreamPool));
        /// <summary>
        /// With a count of 1, the pool holds a single stream with index 0.
        /// </summary>
        private const int StreamsCount = 1;
        private readonly List<TransactionStream> _streams;

        public TransactionStreamPool(int processId, TransactionProcessor processor)
        {
            _streams = InitializeStreams(processId, StreamsCount, processor);
        }

        private static List<TransactionStream> InitializeStreams(int processId, int streamsCount, TransactionProcessor processor)
        {
            var streams = new List<TransactionStream>();
            for (var i = 0; i < streamsCount; i++)
            {
                var stream = new TransactionStream(processId, i, processor);
                streams.Add(stream);
            }
            return streams;
        }
        
        public void Dispose()
        {
            // The list is locked, and it is cleared after its streams are disposed, so a second
            // Dispose finds it empty and does nothing.
            lock (_streams)
            {
                foreach (var transactionStream in _streams)
                {
                    transactionStream.Dispose();
                }
                _streams.Clear();
            }
        }
    }
}
