/*
 * Declares an empty MonoBehaviourGUI subclass inside the Prime31 namespace.
 */
using UnityEngine;


namespace Prime31
{
	public class GameCenterGUIManager : MonoBehaviourGUI
	{}
}
