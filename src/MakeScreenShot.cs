/*
 * Singleton component with an empty Update, so it does nothing per frame.
 */
using UnityEngine;

public class MakeScreenShot : Singleton<MakeScreenShot>
{
    private void Update()
    {
    }
}
