/*
 * Wraps many AppServerHistoryData samples in one protobuf message, so a batch can travel as a
 * single payload. Each sample is written as a nested message under field 10.
 */
#pragma warning disable CS1591, CS0612, NS1001

using ProtoBuf;
using System;
using System.Collections.Generic;


namespace com.drasazo.aop.proto
{
  
    /// <summary>
    /// Wrapper holding a list of app server samples under field number 10.
    /// </summary>
    [global::System.Serializable, ProtoBuf.ProtoContract(Name=@"AppServerHistoryDataList")]
  public class AppServerHistoryDataList : global::ProtoBuf.IExtensible
  {

    public AppServerHistoryDataList() {}
    
    /// <summary>
    /// The list is readonly and has no setter, so protobuf-net adds decoded items to this existing
    /// list, and callers fill it through Add.
    /// </summary>
    private readonly global::System.Collections.Generic.List<AppServerHistoryData> _AppServerHistoryDatas = new global::System.Collections.Generic.List<AppServerHistoryData>();
    [global::ProtoBuf.ProtoMember(10, Name=@"AppServerHistoryDatas", DataFormat = global::ProtoBuf.DataFormat.Default)]
    public global::System.Collections.Generic.List<AppServerHistoryData> AppServerHistoryDatas
    {
      get { return _AppServerHistoryDatas; }
    }
  
    /// <summary>
    /// Keeps unknown fields of the wrapper message, the same way the sample record does.
    /// </summary>
    private global::ProtoBuf.IExtension extensionObject;
    global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
      { return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
  }

}

#pragma warning restore CS1591, CS0612, NS1001
