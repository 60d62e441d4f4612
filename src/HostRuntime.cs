/*
 * Settings read from runtime.json by DataContractJsonSerializer; each field maps to a same-named
 * JSON member.
 */
using System.Runtime.Serialization;

[DataContract]
internal class HostRuntime {
  [DataMember] public string node;
  [DataMember] public string script;
  [DataMember] public string home;
  [DataMember] public string discoveryFile;
  [DataMember] public bool electronRunAsNode;
  [DataMember] public bool appManaged;
}
