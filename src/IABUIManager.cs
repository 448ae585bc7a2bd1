/*
 * Declares an empty MonoBehaviourGUI subclass with no members of its own.
 */
using UnityEngine;
using Prime31;


public class IABUIManager : MonoBehaviourGUI
{}
