#pragma warning disable CS1591, CS0612, NS1001

using ProtoBuf;
using System;
using System.Collections.Generic;


namespace com.drasazo.aop.proto
{
  
    /// <summary>
    /// Wire record for one app server sample. Field numbers 1 to 9 are the contract.
    /// </summary>
    [global::System.Serializable, ProtoBuf.ProtoContract(Name=@"AppServerHistoryData")]
  public class AppServerHistoryData : global::ProtoBuf.IExtensible
  {

    /// <summary>
    /// The public parameterless constructor lets protobuf-net create an instance before it sets the
    /// fields.
    /// </summary>
    public AppServerHistoryData() {}
    
    private long _art;
    /// <summary>
    /// IsRequired means the field is always written, even when it is 0. TwosComplement encodes
    /// negative values as ten-byte varints: -1 takes ten bytes, where ZigZag would take one.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"art", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long art
    {
      get { return _art; }
      set { _art = value; }
    }
    private int _cpuuserpercent;
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"cpuuserpercent", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int cpuuserpercent
    {
      get { return _cpuuserpercent; }
      set { _cpuuserpercent = value; }
    }
    private int _errors_count;
    [global::ProtoBuf.ProtoMember(3, IsRequired = true, Name=@"errors_count", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int errors_count
    {
      get { return _errors_count; }
      set { _errors_count = value; }
    }
    private long _heap_used;
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"heap_used", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long heap_used
    {
      get { return _heap_used; }
      set { _heap_used = value; }
    }
    private long _heap_free;
    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"heap_free", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long heap_free
    {
      get { return _heap_free; }
      set { _heap_free = value; }
    }
    private int _queue_size;
    [global::ProtoBuf.ProtoMember(6, IsRequired = true, Name=@"queue_size", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int queue_size
    {
      get { return _queue_size; }
      set { _queue_size = value; }
    }
    private int _waiters_count;
    [global::ProtoBuf.ProtoMember(7, IsRequired = true, Name=@"waiters_count", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int waiters_count
    {
      get { return _waiters_count; }
      set { _waiters_count = value; }
    }
    private long _throughput;
    [global::ProtoBuf.ProtoMember(8, IsRequired = true, Name=@"throughput", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long throughput
    {
      get { return _throughput; }
      set { _throughput = value; }
    }
    private long _dt;
    [global::ProtoBuf.ProtoMember(9, IsRequired = true, Name=@"dt", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long dt
    {
      get { return _dt; }
      set { _dt = value; }
    }
    /// <summary>
    /// Holds unknown fields met while reading. It is created only when protobuf-net asks with
    /// createIfMissing set to true.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    /// <summary>
    /// The explicit interface implementation keeps this method off the public surface. It passes
    /// the field by ref so that Extensible can create it lazily.
    /// </summary>
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

}

#pragma warning restore CS1591, CS0612, NS1001
