/*
 * Holds a static star-count cheat value that works only while a DebugConsole instance exists;
 * otherwise reads return 0 and writes are dropped.
 */
using Opencoding.Console;
using UnityEngine;

public class UphillRushConsoleCommands : MonoBehaviour
{
    private enum ShaderQualitySetting
    {
        LOW,
        HIGH
    }

    private static int starCountCheatValue;
    public static int StarCountCheatValue
    {
        get
        {
            if (DebugConsole.Instance == null)
            {
                return 0;
            }
            return starCountCheatValue;
        }
        set
        {
            if (DebugConsole.Instance == null)
            {
                return;
            }
            starCountCheatValue = value;
        }
    }
}
