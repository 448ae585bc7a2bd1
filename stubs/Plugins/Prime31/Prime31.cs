// Stand-in for the Prime31 plug-ins' base classes, for running the game's scripts outside the engine.
using UnityEngine;

namespace Prime31
{
    public class MonoBehaviourGUI : MonoBehaviour
    {
    }

    public class AbstractManager : MonoBehaviour
    {
    }
}
