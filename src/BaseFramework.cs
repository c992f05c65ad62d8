using UnityEngine;

namespace BaseFramework
{
    //声音管理, 由lua使用
    public class SoundManager : MonoBehaviour
    {
    }

    //http管理, 由lua使用
    public class HttpManager : MonoBehaviour
    {
    }
}
