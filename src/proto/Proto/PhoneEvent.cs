/*
 * Declares a generated protocol-buffer holder class whose extension registration adds nothing and
 * whose descriptor is set to null.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.ProtocolBuffers;
using pbc = global::Google.ProtocolBuffers.Collections;
using pbd = global::Google.ProtocolBuffers.Descriptors;
using scg = global::System.Collections.Generic;
namespace proto.Proto {
  
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("ProtoGen", "2.4.1.473")]
  public static partial class PhoneEvent {
    #region Extension registration
    public static void RegisterAllExtensions(pb::ExtensionRegistry registry) {
    }
    #endregion
    #region Static variables
    internal static readonly object Descriptor;
    /// <summary>
    /// Runs once before PhoneEvent is first used, so Descriptor stays null from then on.
    /// </summary>
    static PhoneEvent() {
      Descriptor = null;
    }
    #endregion
  }
}

#endregion Designer generated code
