/*
 * Declares an empty component class with no members of its own.
 */
using Opencoding.Console;
using UnityEngine;

public class IngameUphillRushConsoleCommands : MonoBehaviour
{
}
