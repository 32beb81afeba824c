using FishNet.Managing;
using FishNet.Transporting;
using UnityEngine;

public class ServerPortConfig : MonoBehaviour
{
    [SerializeField] private NetworkManager _networkManager;

    private void Start()
    {
        // Port override applies only to headless batch-mode runs.
        if (Application.isBatchMode) // Chạy ở chế độ Server
        {
            // Đặt Transport theo tham số trong batchmode
            string[] args = System.Environment.GetCommandLineArgs();
            // Used when no valid -port= argument is given. If several are given, the last valid
            // one wins.
            ushort port = 7777; // Default fallback

            foreach (var arg in args)
            {
                if (arg.StartsWith("-port=") && ushort.TryParse(arg.Substring("-port=".Length), out ushort portValue))
                {
                    port = portValue;
                }
            }

            // The value is parsed as a port, so one outside 0-65535 (e.g. 70000) is not valid.
            _networkManager.TransportManager.Transport.SetPort(port);

            Debug.Log($"Server started with port: {port}");
        }
    }
}
