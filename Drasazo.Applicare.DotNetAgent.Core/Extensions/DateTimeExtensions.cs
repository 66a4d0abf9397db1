using System;

namespace Drasazo.Applicare.DotNetAgent.Core.Extensions
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        /// <summary>
        /// The time since 1970-01-01 as the value stands: local time stays local, with no UTC
        /// conversion.
        /// </summary>
        public static TimeSpan To1970TimeSpan(this DateTime dateTime)
        {
            return dateTime - Epoch;
        }
    }
}
