using UnityEngine;
using System.Collections;

public class SceneRedirector : MonoBehaviour
{
    [SerializeField]
    private string startingScene = string.Empty;
    [SerializeField]
    private string toScene = string.Empty;
    
    private IEnumerator Start()
    {
        //This is only needed when debugging from the editor!
        if (Application.isEditor) {
            // Only waits in the editor; in a build the coroutine ends at once.
            yield return CoroutineUtil.WaitForSecondsRealtime(0.3f);
        }
    }
}
