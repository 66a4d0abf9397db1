/*
 * Protocol Buffers contracts for protobuf-net that describe .NET memory history samples.
 * DotNetMemHistoryData carries one sample as nine required 64-bit fields numbered 1 to 9.
 * DotNetMemHistoryDataList wraps a repeated list of such samples under field 10. Both implement
 * IExtensible, so fields the contract does not know are kept in the extension object when read and
 * written back when serialized. The field numbers are the wire format, and changing one breaks
 * reading of data already written under the old number.
 */
#pragma warning disable CS1591, CS0612, NS1001

using ProtoBuf;
using System;
using System.Collections.Generic;


namespace com.drasazo.aop.proto
{
  
    [global::System.Serializable, ProtoBuf.ProtoContract(Name=@"DotNetMemHistoryData")]
  public class DotNetMemHistoryData : global::ProtoBuf.IExtensible
  {

    public DotNetMemHistoryData() {}
    
    private long _heap;
    /// <summary>
    /// IsRequired makes protobuf-net write the field even when its value is 0. TwosComplement
    /// encodes it as a plain varint, so a negative value takes ten bytes, whereas ZigZag would keep
    /// small negatives short.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"heap", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long heap
    {
      get { return _heap; }
      set { _heap = value; }
    }
    private long _gen0;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"gen0", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long gen0
    {
      get { return _gen0; }
      set { _gen0 = value; }
    }
    private long _gen1;
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"gen1", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long gen1
    {
      get { return _gen1; }
      set { _gen1 = value; }
    }
    private long _gen2;
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"gen2", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long gen2
    {
      get { return _gen2; }
      set { _gen2 = value; }
    }
    private long _largeObject;
    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"largeObject", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long largeObject
    {
      get { return _largeObject; }
      set { _largeObject = value; }
    }
    private long _promoted0;
    [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name=@"promoted0", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long promoted0
    {
      get { return _promoted0; }
      set { _promoted0 = value; }
    }
    private long _promoted1;
    [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name=@"promoted1", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long promoted1
    {
      get { return _promoted1; }
      set { _promoted1 = value; }
    }
    private long _dt;
    [global::ProtoBuf.ProtoMember(8, IsRequired = true, Name=@"dt", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long dt
    {
      get { return _dt; }
      set { _dt = value; }
    }
    private long _sessionId;
    [global::ProtoBuf.ProtoMember(9, IsRequired = true, Name=@"sessionId", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long sessionId
    {
      get { return _sessionId; }
      set { _sessionId = value; }
    }
    /// <summary>
    /// Created lazily by Extensible.GetExtensionObject, and only when createIfMissing is true, so
    /// samples without unknown fields carry no extension object.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
    [global::System.Serializable, ProtoBuf.ProtoContract(Name=@"DotNetMemHistoryDataList")]
  public class DotNetMemHistoryDataList : global::ProtoBuf.IExtensible
  {

    public DotNetMemHistoryDataList() {}
    
    /// <summary>
    /// The list is readonly with a getter only. On deserialization protobuf-net adds the decoded
    /// samples to this existing list, and it writes each element as its own length-delimited field
    /// 10.
    /// </summary>
    private readonly global::System.Collections.Generic.List<DotNetMemHistoryData> _DotNetMemHistoryDatas = new global::System.Collections.Generic.List<DotNetMemHistoryData>();
    [global::ProtoBuf.ProtoMember(10, Name=@"DotNetMemHistoryDatas", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<DotNetMemHistoryData> DotNetMemHistoryDatas
    {
      get { return _DotNetMemHistoryDatas; }
    }
  
    /// <summary>
    /// Holds the unknown fields of the list message itself, separate from those kept inside each
    /// sample.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

}

#pragma warning restore CS1591, CS0612, NS1001
