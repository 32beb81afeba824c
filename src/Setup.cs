using UnityEngine;
using FishNet.Object;

/// <summary>
/// No behaviour: Start and Update are both empty.
/// </summary>
public class Setup : MonoBehaviour
{
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
