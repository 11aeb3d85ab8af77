// Stand-ins for Google VR's pointer input module and Google.ProtocolBuffers (not available here): names only.
namespace Google.ProtocolBuffers
{
    public sealed class ExtensionRegistry { }
}

namespace Google.ProtocolBuffers.Collections
{
    public static class Lists { }
}

namespace Google.ProtocolBuffers.Descriptors
{
    public sealed class FileDescriptor { }
}

public class GvrPointerInputModule : UnityEngine.EventSystems.BaseInputModule { }
