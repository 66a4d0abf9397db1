/*
 * Describes read-only aggregate statistics for one transaction type and method: hit count, total,
 * maximum and minimum times, first and last times, and percentile values; enumerating it yields
 * untyped members.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Drasazo.Applicare.DotNetAgent.Core.Transactions
{
    public interface ITransactionGroup : IEnumerable
    {
        TransactionType Type { get; }

        int Hits { get; }

        UInt32 TotalTime { get; }

        UInt32 MaxTime { get; }

        UInt32 MinTime { get; }

        string MethodName { get; }

        uint FirstTime { get; }

        uint LastTime { get; }

        uint Per95 { get; }

        uint Per75 { get; }

        uint Per50 { get; }

        uint Per25 { get; }

        uint Per5 { get; }
    }
}
