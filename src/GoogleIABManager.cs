/*
 * Declares an empty AbstractManager subclass with no members of its own.
 */
using UnityEngine;
using Prime31;


public class GoogleIABManager : AbstractManager
{}
