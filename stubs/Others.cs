// Stand-ins for Cinemachine's virtual camera (it keeps what it follows and its lens size; nothing
// is rendered), the Joystick Pack's FloatingJoystick (its Direction is set by the start from
// input), and the namespaces the game only imports (Firebase, FishNet and Unity modules).
using UnityEngine;

namespace Cinemachine
{
    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform Follow;
        public LensSettings m_Lens;
    }
}

public class FloatingJoystick : MonoBehaviour
{
    public Vector2 Direction { get; set; }
}

namespace Firebase.Crashlytics { }
namespace FishNet.CodeGenerating { }
namespace FishNet.Object.Synchronizing { }
namespace FishNet.Component.Transforming { }
namespace FishNet.Managing.Object { }
namespace UnityEngine.Rendering { }
