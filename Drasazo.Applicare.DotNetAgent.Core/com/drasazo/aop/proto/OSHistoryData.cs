/*
 * Protocol Buffers contracts for operating-system history samples, serialized with protobuf-net.
 * OSHistoryData holds one sample with a nested CPUUsage, and OSHistoryDataList wraps many samples
 * in a repeated field. The numbers in ProtoMember are each field's wire identity, so renaming a
 * property keeps compatibility but changing a number does not. Every class keeps unknown fields in
 * an extension object, so data written with a newer schema survives being read and written again.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using System.ComponentModel;

namespace com.drasazo.aop.proto
{
    [global::ProtoBuf.ProtoContract(Name = @"OSHistoryData")]
    [global::System.Serializable]
    public partial class OSHistoryData : global::ProtoBuf.IExtensible
    {
        private long _sessionId;
        /// <summary>
        /// Required members are written even when they hold the default value. TwosComplement
        /// stores the long as a varint, so a negative value takes ten bytes.
        /// </summary>
        [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name = @"sessionId", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public long sessionId
        {
            get { return _sessionId; }
            set { _sessionId = value; }
        }
        private long _dt;
        /// <summary>
        /// Tags in this message run from 5 to 18 in declaration order; reusing one of them for a
        /// new member would misread older data.
        /// </summary>
        [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name = @"dt", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public long dt
        {
            get { return _dt; }
            set { _dt = value; }
        }
        private string _server;
        /// <summary>
        /// Strings use the Default format, which is a length-prefixed UTF-8 value.
        /// </summary>
        [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name = @"server", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string server
        {
            get { return _server; }
            set { _server = value; }
        }
        private CPUUsage _cpuusage;
        /// <summary>
        /// The nested CPUUsage is written as a length-delimited embedded message under tag 8.
        /// </summary>
        [global::ProtoBuf.ProtoMember(8, IsRequired = true, Name = @"cpuusage", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public CPUUsage cpuusage
        {
            get { return _cpuusage; }
            set { _cpuusage = value; }
        }
        private int _processes;
        /// <summary>
        /// A DefaultValue of 0 lets protobuf-net omit this optional field when it equals 0, and a
        /// reader that finds the field missing gets 0 back.
        /// </summary>
        [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name = @"processes", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int processes
        {
            get { return _processes; }
            set { _processes = value; }
        }
        private int _swapmemoryusage;
        /// <summary>
        /// Each optional int below follows the same rule: a value of 0 is left off the wire and
        /// read back as 0.
        /// </summary>
        [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name = @"swapmemoryusage", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int swapmemoryusage
        {
            get { return _swapmemoryusage; }
            set { _swapmemoryusage = value; }
        }
        private int _physicalMemoryFree;
        [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name = @"physicalMemoryFree", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int physicalMemoryFree
        {
            get { return _physicalMemoryFree; }
            set { _physicalMemoryFree = value; }
        }
        private int _processesQuelueLength;
        [global::ProtoBuf.ProtoMember(12, IsRequired = false, Name = @"processesQuelueLength", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int processesQuelueLength
        {
            get { return _processesQuelueLength; }
            set { _processesQuelueLength = value; }
        }
        private int _pageFileUsage;
        [global::ProtoBuf.ProtoMember(13, IsRequired = false, Name = @"pageFileUsage", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int pageFileUsage
        {
            get { return _pageFileUsage; }
            set { _pageFileUsage = value; }
        }
        private int _diskTransfers;
        [global::ProtoBuf.ProtoMember(14, IsRequired = false, Name = @"diskTransfers", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int diskTransfers
        {
            get { return _diskTransfers; }
            set { _diskTransfers = value; }
        }
        private int _contextSwitches;
        [global::ProtoBuf.ProtoMember(15, IsRequired = false, Name = @"contextSwitches", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int contextSwitches
        {
            get { return _contextSwitches; }
            set { _contextSwitches = value; }
        }
        private int _tcpConnections;
        [global::ProtoBuf.ProtoMember(16, IsRequired = false, Name = @"tcpConnections", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int tcpConnections
        {
            get { return _tcpConnections; }
            set { _tcpConnections = value; }
        }
        private int _load;
        [global::ProtoBuf.ProtoMember(17, IsRequired = false, Name = @"load", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int load
        {
            get { return _load; }
            set { _load = value; }
        }
        private bool _isWindows;
        /// <summary>
        /// The optional bool is likewise skipped when it is false.
        /// </summary>
        [global::ProtoBuf.ProtoMember(18, IsRequired = false, Name = @"isWindows", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [global::System.ComponentModel.DefaultValue(default(bool))]
        public bool isWindows
        {
            get { return _isWindows; }
            set { _isWindows = value; }
        }
        /// <summary>
        /// Holds fields this contract does not know; it stays null until protobuf-net asks for it
        /// with createIfMissing set to true.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        /// <summary>
        /// Implemented explicitly, so the extension hook does not appear among the class's public
        /// members.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

    [global::ProtoBuf.ProtoContract(Name = @"CPUUsage")]
    [global::System.Serializable]
    public partial class CPUUsage : global::ProtoBuf.IExtensible
    {
        private int _user;
        /// <summary>
        /// CPUUsage numbers its fields 1 to 4, independent of OSHistoryData's tags.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"user", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int user
        {
            get { return _user; }
            set { _user = value; }
        }
        private int _system;
        [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name = @"system", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int system
        {
            get { return _system; }
            set { _system = value; }
        }
        private int _io;
        [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"io", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int io
        {
            get { return _io; }
            set { _io = value; }
        }
        private int _max;
        /// <summary>
        /// max is optional like the other fields here, so 0 is never written and a missing value
        /// reads as 0.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"max", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        [global::System.ComponentModel.DefaultValue(default(int))]
        public int max
        {
            get { return _max; }
            set { _max = value; }
        }
        /// <summary>
        /// Separate from OSHistoryData's extension store; each message keeps its own unknown
        /// fields.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }

   
    [global::ProtoBuf.ProtoContract(Name = @"OSHistoryDataList")]
    [global::System.Serializable]
    public partial class OSHistoryDataList : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// The list is created once and exposed without a setter, so protobuf-net fills it by
        /// adding to this existing instance when reading.
        /// </summary>
        private readonly global::System.Collections.Generic.List<OSHistoryData> _oSHistoryDatas = new global::System.Collections.Generic.List<OSHistoryData>();
        /// <summary>
        /// Tag 19 is a repeated field: each sample is written as its own embedded message under
        /// that tag, in list order.
        /// </summary>
        [global::ProtoBuf.ProtoMember(19, Name = @"oSHistoryDatas", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<OSHistoryData> oSHistoryDatas
        {
            get { return _oSHistoryDatas; }
        }

        /// <summary>
        /// Unknown fields of the list message itself are kept here.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
