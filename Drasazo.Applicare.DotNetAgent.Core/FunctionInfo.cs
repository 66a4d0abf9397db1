/*
 * Describes a profiled function by id, type and name. Equality and hashing rest on the name alone,
 * compared with invariant-culture rules, so two entries with different Id or GlobalId but the same
 * Name are equal.
 */
using System;

namespace Drasazo.Applicare.DotNetAgent.Core
{
    [Serializable]
    public class FunctionInfo
    {
        public FunctionInfo(uint id, FunctionType type, string name)
        {
            Id = id;
            Type = type;
            Name = name;
        }

        public FunctionType Type { get; private set; }
        public uint Id { get; private set; }
        /// <summary>
        /// GlobalId is the only member settable after construction, and it takes no part in
        /// equality.
        /// </summary>
        public uint GlobalId { get; set; }
        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FunctionInfo);
        }

        /// <summary>
        /// Hashes the name alone, as Equals compares it, so equal entries share one hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Name == null ? 0 : StringComparer.InvariantCulture.GetHashCode(Name);
        }

        public bool Equals(FunctionInfo other)
        {
            if (other == null)
                return false;

            return string.Equals(other.Name, Name, StringComparison.InvariantCulture);
        }
    }
}
