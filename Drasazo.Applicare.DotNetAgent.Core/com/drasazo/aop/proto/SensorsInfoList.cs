/*
 * protobuf-net message that wraps a repeated SensorsData field under number 1, the list form in
 * which sensor readings travel together.
 */
using System;
using ProtoBuf;


namespace com.drasazo.aop.proto
{
    [global::ProtoBuf.ProtoContract(Name = @"SensorsInfoList")]
    [Serializable]
    public class SensorsInfoList : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// The list is created with the object and has no setter, so it is never null; protobuf-net
        /// adds decoded items to this same list.
        /// </summary>
        private readonly global::System.Collections.Generic.List<SensorsData> _sensorsData =
            new global::System.Collections.Generic.List<SensorsData>();

        [global::ProtoBuf.ProtoMember(1, Name = @"sensorsData", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public global::System.Collections.Generic.List<com.drasazo.aop.proto.SensorsData> sensorsData
        {
            get { return _sensorsData; }
        }
        private global::ProtoBuf.IExtension extensionObject;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
    }
}
