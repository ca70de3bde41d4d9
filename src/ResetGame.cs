/*
 * Loads the scene whose name is set in Scene whenever PerformReset is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ResetGame : MonoBehaviour {

    public string Scene;

    public void PerformReset () {
        SceneManager.LoadScene(Scene);
	}
}
