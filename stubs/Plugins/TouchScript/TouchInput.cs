// Stand-in for the TouchScript plug-in's Windows touch input sources, for running the game's
// scripts outside the engine.
using UnityEngine;

namespace TouchScript.InputSources
{
    public class Win7TouchInput : Behaviour
    {
    }

    public class Win8TouchInput : Behaviour
    {
    }
}
