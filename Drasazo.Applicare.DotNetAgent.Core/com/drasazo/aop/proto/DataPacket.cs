/*
 * protobuf-net contracts for the summary upload. A DataPacketList holds DataPackets plus the
 * server and client id, and each DataPacket covers a from–to range with Entry items carrying name,
 * count, total, minimum and maximum time, type and database name. The ProtoMember numbers are the
 * wire identity, so changing a number or IsRequired breaks readers of the same schema.
 * TwosComplement encodes integers as plain varints, so a negative value takes 10 bytes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;

namespace com.drasazo.aop.proto
{
    [global::System.Serializable, ProtoContract(Name = @"Entry")]
    public class Entry : IExtensible
    {
        public Entry() {}
        private string _name;
        /// <summary>
        /// Required field 1; the message is only valid on the wire with a name present.
        /// </summary>
        [ProtoMember(1, IsRequired = true, Name = @"name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        private int _count;
        [ProtoMember(2, IsRequired = true, Name = @"count", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public int count
        {
            get { return _count; }
            set { _count = value; }
        }
        private long _time;
        [ProtoMember(3, IsRequired = true, Name = @"time", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public long time
        {
            get { return _time; }
            set { _time = value; }
        }
        private string _type;
        [ProtoMember(4, IsRequired = true, Name = @"type", DataFormat = global::ProtoBuf.DataFormat.Default)]
        public string type
        {
            get { return _type; }
            set { _type = value; }
        }
        /// <summary>
        /// Optional field 5: protobuf-net leaves it out when it equals its DefaultValue "", and a
        /// reader that finds it missing keeps "".
        /// </summary>
        private string _database_name = "";
        [ProtoMember(5, IsRequired = false, Name = @"database_name", DataFormat = global::ProtoBuf.DataFormat.Default)]
        [DefaultValue("")]
        public string database_name
        {
            get { return _database_name; }
            set { _database_name = value; }
        }
        private long _min_time;
        [ProtoMember(6, IsRequired = true, Name = @"min_time", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public long min_time
        {
            get { return _min_time; }
            set { _min_time = value; }
        }
        private long _max_time;
        [ProtoMember(7, IsRequired = true, Name = @"max_time", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
        public long max_time
        {
            get { return _max_time; }
            set { _max_time = value; }
        }
        /// <summary>
        /// Holds fields not declared in this class, so they survive a deserialize and reserialize
        /// round trip.
        /// </summary>
        private IExtension extensionObject;
        IExtension IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
        }
    }

  [global::System.Serializable, ProtoContract(Name = @"DataPacket")]
  public class DataPacket : IExtensible
  {
    public DataPacket() {}
    
    private long _from;
    [ProtoMember(1, IsRequired = true, Name=@"from", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long from
    {
      get { return _from; }
      set { _from = value; }
    }
    private long _to;
    [ProtoMember(2, IsRequired = true, Name=@"to", DataFormat = global::ProtoBuf.DataFormat.TwosComplement)]
    public long to
    {
      get { return _to; }
      set { _to = value; }
    }
    /// <summary>
    /// Read-only list with no setter: callers add to it, and protobuf-net fills the existing
    /// instance when reading repeated field 3.
    /// </summary>
    private readonly List<com.drasazo.aop.proto.Entry> _data = new List<com.drasazo.aop.proto.Entry>();
    [ProtoMember(3, Name=@"data", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public List<com.drasazo.aop.proto.Entry> data
    {
      get { return _data; }
    }

    private IExtension extensionObject;
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
    {
      return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }
  }

  [global::System.Serializable, ProtoContract(Name = @"DataPacketList")]
  public class DataPacketList : IExtensible
  {
    public DataPacketList() {}
    
    /// <summary>
    /// Repeated field 1, filled in place in the same way as DataPacket.data.
    /// </summary>
    private readonly List<com.drasazo.aop.proto.DataPacket> _list = new List<com.drasazo.aop.proto.DataPacket>();
    [ProtoMember(1, Name=@"list", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public List<com.drasazo.aop.proto.DataPacket> list
    {
      get { return _list; }
    }
  
    private string _server;
    [ProtoMember(2, IsRequired = true, Name=@"server", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public string server
    {
      get { return _server; }
      set { _server = value; }
    }
    /// <summary>
    /// Optional field 3 with default "", omitted on the wire when empty.
    /// </summary>
    private string _clientId = "";
    [ProtoMember(3, IsRequired = false, Name=@"clientId", DataFormat = global::ProtoBuf.DataFormat.Default), DefaultValue("")]
    public string clientId
    {
      get { return _clientId; }
      set { _clientId = value; }
    }
    private IExtension extensionObject;
    IExtension IExtensible.GetExtensionObject(bool createIfMissing)
    {
      return Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
    }
  }
  
}
