/*
 * protobuf-net message carrying one sensor property reading: the session and timestamp it belongs
 * to, the server and dashboard, the mbean type and name, and the property's name and value. Each
 * property is backed by a plain field. The ProtoMember numbers, not the C# names, identify fields
 * on the wire, so they must stay unchanged for the other side to read them.
 */
using System;
using ProtoBuf;

namespace com.drasazo.aop.proto
{
    [global::ProtoBuf.ProtoContract(Name = @"SensorsData")]
    [Serializable]
    public class SensorsData : global::ProtoBuf.IExtensible
    {
        private long _sessionId;
        /// <summary>
        /// DataFormat.FixedSize stores sessionId and dt as fixed eight-byte values rather than
        /// varints, and IsRequired makes protobuf-net write them even when they are zero.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name = @"sessionId", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public long sessionId
        {
            get { return _sessionId; }
            set { _sessionId = value; }
        }
        private long _dt;
        [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name = @"dt", DataFormat = global::ProtoBuf.DataFormat.FixedSize)]
        public long dt
        {
            get { return _dt; }
            set { _dt = value; }
        }
        private string _server;
        /// <summary>
        /// Strings use the default length-prefixed UTF-8 encoding; every member numbered 2 through
        /// 9 is marked required.
        /// </summary>
        [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name = @"server", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string server
        {
            get { return _server; }
            set { _server = value; }
        }
        private string _dashboard;
        [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name = @"dashboard", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string dashboard
        {
            get { return _dashboard; }
            set { _dashboard = value; }
        }
        private string _mbeanType;
        [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name = @"mbeanType", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string mbeanType
        {
            get { return _mbeanType; }
            set { _mbeanType = value; }
        }
        private string _mbeanName;
        [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name = @"mbeanName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string mbeanName
        {
            get { return _mbeanName; }
            set { _mbeanName = value; }
        }
        private string _propertyName;
        [global::ProtoBuf.ProtoMember(8, IsRequired = true, Name = @"propertyName", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string propertyName
        {
            get { return _propertyName; }
            set { _propertyName = value; }
        }
        private string _propertyValue;
        [global::ProtoBuf.ProtoMember(9, IsRequired = true, Name = @"propertyValue", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string propertyValue
        {
            get { return _propertyValue; }
            set { _propertyValue = value; }
        }
        /// <summary>
        /// Holds fields a reader does not recognise so they survive a round-trip; protobuf-net
        /// creates it lazily through GetExtensionObject, only when createIfMissing is true.
        /// </summary>
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
