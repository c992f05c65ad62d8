// Stand-in for the OpenInstall SDK's component (not OpenInstall's code): there is no OpenInstall
// service here, so Init is only logged.
using UnityEngine;

namespace io.openinstall.unity
{
    public class OpenInstall : MonoBehaviour
    {
        public void Init()
        {
            Debug.Log("OpenInstall Init");
        }
    }
}
