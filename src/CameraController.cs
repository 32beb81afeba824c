using Cinemachine;
using UnityEngine;

/// <summary>
/// The gameplay camera: it follows the local hole and its size follows the hole's scale.
/// </summary>
public class CameraController : MonoBehaviour
{
    [SerializeField] private CinemachineVirtualCamera virtualCam;
    [SerializeField] private float sizePerScale = 10f;

    public CinemachineVirtualCamera GetVirtualCam()
    {
        return virtualCam;
    }

    public void SetOrthorSizeCamera(float scale)
    {
        virtualCam.m_Lens.OrthographicSize = sizePerScale * scale;
    }
}
