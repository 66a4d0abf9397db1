/*
 * Declares the protobuf-net messages for reporting transactions. A TransactionList carries a
 * server name, an optional client id and two repeated lists of TransactionProto, one for
 * transactions and one for slow traces. Each TransactionProto holds its name, timing, flags,
 * Parameter entries and a tree of TraceContextProto nodes, which nest through their own children
 * list. Fields are identified on the wire by their ProtoMember numbers, not their names, so a
 * number must stay fixed once data is exchanged, and every peer must use the same numbers.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace com.drasazo.aop.proto
{
    /// <summary>
    /// One recorded transaction; name, startTime and duration are required and always written,
    /// while the other scalar members are skipped when they equal their DefaultValue.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TransactionProto")]
  public class TransactionProto : global::ProtoBuf.IExtensible
  {
    public TransactionProto() {}
    
    private string _name;
    /// <summary>
    /// IsRequired makes protobuf-net write this field even when it holds its default.
    /// </summary>
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string name
    {
      get { return _name; }
      set { _name = value; }
    }
    /// <summary>
    /// Get-only: protobuf-net appends decoded items to this existing list, and each item is written
    /// as a separate field-2 entry.
    /// </summary>
    private readonly global::System.Collections.Generic.List<Parameter> _params = new global::System.Collections.Generic.List<Parameter>();
    [global::ProtoBuf.ProtoMember(2, Name=@"params", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<Parameter> @params
    {
      get { return _params; }
    }
    
    private readonly global::System.Collections.Generic.List<TraceContextProto> _contexts = new global::System.Collections.Generic.List<TraceContextProto>();
    [global::ProtoBuf.ProtoMember(3, Name=@"contexts", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<TraceContextProto> contexts
    {
      get { return _contexts; }
    }
    
    private long _startTime;
    /// <summary>
    /// TwosComplement writes the long as a plain varint: small positive values are short, but any
    /// negative value takes ten bytes.
    /// </summary>
    [global::ProtoBuf.ProtoMember(4, IsRequired = true, Name=@"startTime", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long startTime
    {
      get { return _startTime; }
      set { _startTime = value; }
    }
    
    private long _duration;
    [global::ProtoBuf.ProtoMember(5, IsRequired = true, Name=@"duration", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long duration
    {
      get { return _duration; }
      set { _duration = value; }
    }
    /// <summary>
    /// Starts as the empty string to match its DefaultValue, so an unset exception is omitted when
    /// written and reads back as empty when absent.
    /// </summary>
    private string _exception = "";
    [global::System.ComponentModel.DefaultValue("")]
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"exception", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string exception
    {
      get { return _exception; }
      set { _exception = value; }
    }
    /// <summary>
    /// Omitted on the wire while false, its DefaultValue; a missing field leaves it false.
    /// </summary>
    private bool _slow;
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"slow", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue(false)]
    public bool slow
    {
      get { return _slow; }
      set { _slow = value; }
    }
    private string _type = "";
    [global::System.ComponentModel.DefaultValue("")]
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"type", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string type
    {
      get { return _type; }
      set { _type = value; }
    }
    /// <summary>
    /// slowDesc, like ip and methodName below, starts empty and is left off the wire while empty.
    /// </summary>
    private string _slowDesc = "";
    [global::ProtoBuf.ProtoMember(9, IsRequired = false, Name=@"slowDesc", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string slowDesc
    {
      get { return _slowDesc; }
      set { _slowDesc = value; }
    }
    private string _ip = "";
    [global::ProtoBuf.ProtoMember(10, IsRequired = false, Name=@"ip", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string ip
    {
      get { return _ip; }
      set { _ip = value; }
    }
    private string _methodName = "";
    [global::ProtoBuf.ProtoMember(11, IsRequired = false, Name=@"methodName", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string methodName
    {
      get { return _methodName; }
      set { _methodName = value; }
    }
    /// <summary>
    /// Holds fields whose numbers this contract doesn't declare, kept from decoding so they are
    /// written back out; it is created only when GetExtensionObject is called with createIfMissing
    /// true.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
    /// <summary>
    /// A type/value pair of strings, each omitted when empty.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"Parameter")]
  public class Parameter : global::ProtoBuf.IExtensible
  {
    public Parameter() {}
    private string _type = "";
    [global::ProtoBuf.ProtoMember(1, IsRequired = false, Name=@"type", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string type
    {
      get { return _type; }
      set { _type = value; }
    }
    private string _value = "";
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"value", DataFormat = global::ProtoBuf.DataFormat.Default)]
    [global::System.ComponentModel.DefaultValue("")]
    public string value
    {
      get { return _value; }
      set { _value = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
    /// <summary>
    /// One node of a transaction's context tree: a name with count, time and CPU figures, with
    /// further nodes nested in children to any depth.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TraceContextProto")]
  public class TraceContextProto : global::ProtoBuf.IExtensible
  {
    public TraceContextProto() {}
    
    private string _name;
    [global::ProtoBuf.ProtoMember(1, IsRequired = true, Name=@"name", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string name
    {
      get { return _name; }
      set { _name = value; }
    }
    /// <summary>
    /// count and time are skipped when zero, so a zero and a missing field read back alike.
    /// </summary>
    private int _count;
    [global::ProtoBuf.ProtoMember(2, IsRequired = false, Name=@"count", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int count
    {
      get { return _count; }
      set { _count = value; }
    }
    private long _time;
    [global::System.ComponentModel.DefaultValue(default(long))]
    [global::ProtoBuf.ProtoMember(3, IsRequired = false, Name=@"time", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long time
    {
      get { return _time; }
      set { _time = value; }
    }
    /// <summary>
    /// Repeated field 4 holds child nodes of this same type; a node with no children writes nothing
    /// for it.
    /// </summary>
    private readonly global::System.Collections.Generic.List<TraceContextProto> _children = new global::System.Collections.Generic.List<TraceContextProto>();
    [global::ProtoBuf.ProtoMember(4, Name=@"children", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<TraceContextProto> children
    {
      get { return _children; }
    }
    
    /// <summary>
    /// CPU figures travel as strings, so any formatting or parsing lives with the code that fills
    /// and reads them.
    /// </summary>
    private string _systemCpu = "";
    [global::System.ComponentModel.DefaultValue("")]
    [global::ProtoBuf.ProtoMember(5, IsRequired = false, Name=@"systemCpu", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string systemCpu
    {
      get { return _systemCpu; }
      set { _systemCpu = value; }
    }
    private string _userCpu = "";
    [global::System.ComponentModel.DefaultValue("")]
    [global::ProtoBuf.ProtoMember(6, IsRequired = false, Name=@"userCpu", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string userCpu
    {
      get { return _userCpu; }
      set { _userCpu = value; }
    }
    /// <summary>
    /// Like count, a zero is not written.
    /// </summary>
    private int _nrCPU;
    [global::ProtoBuf.ProtoMember(7, IsRequired = false, Name=@"nrCPU", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    [global::System.ComponentModel.DefaultValue(default(int))]
    public int nrCPU
    {
      get { return _nrCPU; }
      set { _nrCPU = value; }
    }
    /// <summary>
    /// Optional like the others; a zero start time is not written and reads back as zero.
    /// </summary>
    private int _startTime;
    [global::System.ComponentModel.DefaultValue(default(int))]
    [global::ProtoBuf.ProtoMember(8, IsRequired = false, Name=@"startTime", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public int startTime
    {
      get { return _startTime; }
      set { _startTime = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
  
    /// <summary>
    /// The outer message sent for a batch: server is required, and transactions and slowTraces are
    /// separate repeated fields 1 and 3, so the same TransactionProto type can appear in either.
    /// </summary>
    [global::System.Serializable, global::ProtoBuf.ProtoContract(Name=@"TransactionList")]
  public class TransactionList : global::ProtoBuf.IExtensible
  {
    public TransactionList() {}
    
    /// <summary>
    /// Repeated field 1; an empty list writes nothing, and decoding adds to this list rather than
    /// replacing it.
    /// </summary>
    private readonly global::System.Collections.Generic.List<TransactionProto> _transactions = new global::System.Collections.Generic.List<TransactionProto>();
    [global::ProtoBuf.ProtoMember(1, Name=@"transactions", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<TransactionProto> transactions
    {
      get { return _transactions; }
    }
    
    private string _server;
    /// <summary>
    /// Required, so it is always written; it has no initializer, so it stays null until set.
    /// </summary>
    [global::ProtoBuf.ProtoMember(2, IsRequired = true, Name=@"server", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string server
    {
      get { return _server; }
      set { _server = value; }
    }
    private readonly global::System.Collections.Generic.List<TransactionProto> _slowTraces = new global::System.Collections.Generic.List<TransactionProto>();
    [global::ProtoBuf.ProtoMember(3, Name=@"slowTraces", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<TransactionProto> slowTraces
    {
      get { return _slowTraces; }
    }
    
    /// <summary>
    /// Optional: omitted while empty, which is its initial value.
    /// </summary>
    private string _clientId = "";
    [global::System.ComponentModel.DefaultValue("")]
    [global::ProtoBuf.ProtoMember(4, IsRequired = false, Name=@"clientId", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string clientId
    {
      get { return _clientId; }
      set { _clientId = value; }
    }
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }
}
