using System;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    /// <summary>
    /// MarshalByRefObject, as the memory and app server history storages are. OS history is posted
    /// as it is sampled, so nothing is kept here yet.
    /// </summary>
    public class OSHistoryStorage : MarshalByRefObject
    {
    }
}
