/*
 * Singleton wrapper around Unity's SceneManager that loads and unloads scenes by build index or by
 * name, with an optional one-shot callback for each operation. Callbacks wait in four dictionaries
 * keyed by index or by normalized scene path. The matching OnSceneDone method invokes and removes
 * a callback either right after a synchronous call or after a coroutine has polled the
 * AsyncOperation to completion. Unity scene events, subscribed in Awake and removed in OnDestroy,
 * keep track of the loaded scene names and the active scene for the static queries. Scene switches
 * go through LoadSceneLoader and are throttled to one per half second.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class TSSceneManager : Singleton<TSSceneManager> {    
    /// <summary>
    /// Time.time of the last accepted scene switch, used for the half-second throttle.
    /// </summary>
    float latestSceneSwitchTime;

    /// <summary>
    /// Pending one-shot callbacks; Dictionary.Add throws if a key is already present, so each scene
    /// can have only one outstanding callback per map.
    /// </summary>
    Dictionary<int, System.Action> onIndexSceneLoadCallbacks = new Dictionary<int, System.Action>();
    Dictionary<string, System.Action> onNameSceneLoadCallbacks = new Dictionary<string, System.Action>();

    Dictionary<int, System.Action> onIndexSceneUnloadCallbacks = new Dictionary<int, System.Action>();
    Dictionary<string, System.Action> onNameSceneUnloadCallbacks = new Dictionary<string, System.Action>();

    /// <summary>
    /// Filled by the sceneLoaded and sceneUnloaded events with plain scene names, not the
    /// Assets/Scenes paths used as callback keys.
    /// </summary>
    List<string> activeSceneNames = new List<string>();
    Scene activeScene;

    void Awake(){
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneUnloaded += OnSceneUnloaded;
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    /// <summary>
    /// Removes the handlers added in Awake so the static SceneManager events stop calling this
    /// instance.
    /// </summary>
    public override void OnDestroy(){
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        base.OnDestroy();
    }

//----| SCENE SWITCH |-----------------------------------------------

    public static void SwitchScenes(SceneSwitch _sceneSwitch){
        Singleton<TSSceneManager>.Instance.SwitchScenesInternal(_sceneSwitch);
    }

    /// <summary>
    /// Measured in scaled Time.time: after a switch accepted at 10.0, a call at 10.3 is ignored and
    /// a call at 10.6 starts.
    /// </summary>
    void SwitchScenesInternal(SceneSwitch _sceneSwitch){
        if(Time.time - latestSceneSwitchTime > 0.5f){
            latestSceneSwitchTime = Time.time;
            StartCoroutine(LoadSceneLoader.StartLoadRoutine(_sceneSwitch));
        }
    }
    
//----| INDEXED SCENE LOADER |---------------------------------------

    public static void LoadScene(int levelIndex, bool loadAsync, LoadSceneMode loadSceneMode, System.Action onSceneLoaded = null){
        Singleton<TSSceneManager>.Instance.LoadSceneInternal(levelIndex, loadAsync, loadSceneMode, onSceneLoaded);
    }

    /// <summary>
    /// The callback is registered before loading, so the synchronous branch can fire it right after
    /// SceneManager.LoadScene returns.
    /// </summary>
    public void LoadSceneInternal(int levelIndex, bool loadAsync, LoadSceneMode loadSceneMode, System.Action onSceneLoaded){
        
        if(onSceneLoaded != null){
            onIndexSceneLoadCallbacks.Add(levelIndex,onSceneLoaded);
        }
        
        if(loadAsync){
            AsyncOperation asyncOp = SceneManager.LoadSceneAsync(levelIndex, loadSceneMode);
            StartCoroutine(WaitForSceneLoadRoutine(levelIndex, asyncOp, loadSceneMode));
        }else{
            SceneManager.LoadScene(levelIndex, loadSceneMode);
            OnSceneDoneLoading(levelIndex, loadSceneMode);
        }
    }

    /// <summary>
    /// Polls once per frame until the operation reports done, then runs the completion step.
    /// </summary>
    IEnumerator WaitForSceneLoadRoutine(int levelIndex,AsyncOperation asyncOp, LoadSceneMode loadSceneMode){
        while (!asyncOp.isDone){
            yield return 0;
        }
        OnSceneDoneLoading(levelIndex, loadSceneMode);
    }

    void OnSceneDoneLoading(int levelIndex, LoadSceneMode loadSceneMode){
        
        // Only single-mode loads reset the time scale; additive loads leave it as it is.
        if(loadSceneMode == LoadSceneMode.Single){
            Singleton<GameController>.Instance.ResetTimeScale();
        }    
        
        if(onIndexSceneLoadCallbacks.ContainsKey(levelIndex)){
            onIndexSceneLoadCallbacks[levelIndex].Invoke();
            onIndexSceneLoadCallbacks.Remove(levelIndex);
        }
    }

//----| NAMED SCENE LOADER |-----------------------------------------

    public static void LoadScene(string levelName, bool loadAsync = true, LoadSceneMode loadSceneMode = LoadSceneMode.Single, System.Action onSceneLoaded = null){
        Singleton<TSSceneManager>.Instance.LoadSceneInternal(levelName, loadAsync, loadSceneMode, onSceneLoaded);
    }
    /// <summary>
    /// Turns a bare name into a project path, so Menu becomes Assets/Scenes/Menu.unity; a name
    /// already starting with Assets/Scenes/ is returned unchanged.
    /// </summary>
    public static string GetAbsoluteLevelName(string LevelName){
        if(!LevelName.StartsWith("Assets/Scenes/")) {
            LevelName = "Assets/Scenes/" + LevelName + ".unity";
        }
        return LevelName;
    }
    public void LoadSceneInternal(string levelName, bool loadAsync, LoadSceneMode loadSceneMode, System.Action onSceneLoaded){
        
        string levelNameProcessed = GetAbsoluteLevelName(levelName);

        if(onSceneLoaded != null){
            onNameSceneLoadCallbacks.Add(levelNameProcessed, onSceneLoaded);
        }
        
        // Turns off each EventSystem found before a single-mode load; nothing in this class turns
        // them back on.
        if(loadSceneMode == LoadSceneMode.Single) DeactivateUI();

        if(loadAsync){

            AsyncOperation asyncOp = SceneManager.LoadSceneAsync(levelNameProcessed, loadSceneMode);
            StartCoroutine(WaitForSceneLoadRoutine(levelNameProcessed, asyncOp, loadSceneMode));
        }else{
            SceneManager.LoadScene(levelNameProcessed, loadSceneMode);
            // Passes the raw name; OnSceneDoneLoading normalizes it again for the lookup, but its
            // LaunchScene check sees the name as given.
            OnSceneDoneLoading(levelName, loadSceneMode);
        }
    }

    IEnumerator WaitForSceneLoadRoutine(string levelName, AsyncOperation asyncOp, LoadSceneMode loadSceneMode){
        while (!asyncOp.isDone){
            yield return 0;
        }
        OnSceneDoneLoading(levelName, loadSceneMode);
    }

    void OnSceneDoneLoading(string levelName, LoadSceneMode loadSceneMode){
        
        // The LaunchScene exclusion compares the name exactly as passed in, before normalization.
        if(levelName != "LaunchScene" && loadSceneMode == LoadSceneMode.Single){
            Singleton<GameController>.Instance.ResetTimeScale();
        }
        
        // Normalizing again lets both raw and already normalized names find the key stored at
        // registration.
        string levelKey = GetAbsoluteLevelName(levelName);
        if(onNameSceneLoadCallbacks.ContainsKey(levelKey)){
            onNameSceneLoadCallbacks[levelKey].Invoke();
            onNameSceneLoadCallbacks.Remove(levelKey);
        }
    }

//----| INDEXED SCENE UNLOAD |---------------------------------------
    
    public static void UnloadScene(int levelIndex, bool unloadAsync, System.Action onSceneUnloaded = null){
        Singleton<TSSceneManager>.Instance.UnloadSceneInternal(levelIndex, unloadAsync, onSceneUnloaded);
    }

    /// <summary>
    /// Same flow as the indexed loader: register the optional callback, unload, then fire the
    /// callback at once or after polling.
    /// </summary>
    void UnloadSceneInternal(int levelIndex, bool unloadAsync, System.Action onSceneUnloaded){
        
        if(onSceneUnloaded != null){
            onIndexSceneUnloadCallbacks.Add(levelIndex,onSceneUnloaded);
        }
        
        if(unloadAsync){
            AsyncOperation asyncOp = SceneManager.UnloadSceneAsync(levelIndex);
            StartCoroutine(WaitForSceneUnloadRoutine(levelIndex, asyncOp));
        }else{
            SceneManager.UnloadScene(levelIndex);
            OnSceneDoneUnloading(levelIndex);
        }
    }

    IEnumerator WaitForSceneUnloadRoutine(int levelIndex,AsyncOperation asyncOp){
        while (!asyncOp.isDone){
            yield return 0;
        }
        OnSceneDoneUnloading(levelIndex);
    }

    void OnSceneDoneUnloading(int levelIndex){
        if(onIndexSceneUnloadCallbacks.ContainsKey(levelIndex)){
            onIndexSceneUnloadCallbacks[levelIndex].Invoke();
            onIndexSceneUnloadCallbacks.Remove(levelIndex);
        }
    }

//----| NAMED SCENE UNLOAD |-----------------------------------------

    public static void UnloadScene(string levelName, bool unloadAsync, System.Action onSceneUnloaded = null){
        Singleton<TSSceneManager>.Instance.UnloadSceneInternal(levelName, unloadAsync, onSceneUnloaded);
    } void UnloadSceneInternal(string levelName, bool unloadAsync, System.Action onSceneUnloaded){
        
        // Normalized before both the callback key and the unload call, so the completion step can
        // use the name directly as the key.
        levelName = GetAbsoluteLevelName(levelName);
        if(onSceneUnloaded != null){
            onNameSceneUnloadCallbacks.Add(levelName, onSceneUnloaded);
        }
        
        if(unloadAsync){
            AsyncOperation asyncOp = SceneManager.UnloadSceneAsync(levelName);
            StartCoroutine(WaitForSceneUnloadRoutine(levelName, asyncOp));
        }else{
            SceneManager.UnloadScene(levelName);
            OnSceneDoneUnloading(levelName);
        }
    }

    IEnumerator WaitForSceneUnloadRoutine(string levelName,AsyncOperation asyncOp){
        while (!asyncOp.isDone){
            yield return 0;
        }
        OnSceneDoneUnloading(levelName);
    }

    void OnSceneDoneUnloading(string levelName){
        if(onNameSceneUnloadCallbacks.ContainsKey(levelName)){
            onNameSceneUnloadCallbacks[levelName].Invoke();
            onNameSceneUnloadCallbacks.Remove(levelName);
        }
    }

//----| SCENE EVENTS |-----------------------------------------------

    void OnSceneUnloaded(Scene scene){
        // With OnSceneLoaded skipping names already present, each name appears at most once, so
        // one removal clears it.
        if(activeSceneNames.Contains(scene.name)){
            activeSceneNames.Remove(scene.name);
        }
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode sceneMode){
        if(!activeSceneNames.Contains(scene.name)){
            activeSceneNames.Add(scene.name);
        }
    }

    /// <summary>
    /// Stored so that the IsActiveScene queries can compare against it.
    /// </summary>
    void OnActiveSceneChanged(Scene previousScene, Scene currentNewScene){
        activeScene = currentNewScene;
    }

//----| UTILITY |----------------------------------------------------

    void DeactivateUI(){
        EventSystem[] eventsSystems = FindObjectsOfType(typeof(EventSystem)) as EventSystem[];
        Debug.Log(eventsSystems);   

        //Loop through all found eventsSystems and disable it, this so we're sure they are disabled.
        for (int i = 0; i < eventsSystems.Length; i++){
            eventsSystems[i].enabled = false;
        }
    }
    
    public static void OnSceneInitializeStarted(SceneInitializer initializer){
        LoadSceneLoader.AddSceneInitializer(initializer);
    }

//----| INTERFACE |--------------------------------------------------

    public static bool IsActiveScene(int sceneIndex){
        // Compares against the scene recorded by the last activeSceneChanged event.
        return Singleton<TSSceneManager>.Instance.activeScene.buildIndex == sceneIndex;
    }
    public static bool IsActiveScene(string sceneName){
        return Singleton<TSSceneManager>.Instance.activeScene.name == sceneName;
    }
    
    /// <summary>
    /// Expects a plain scene name as reported by Unity, not a path from GetAbsoluteLevelName.
    /// </summary>
    public static bool HasSceneLoaded(string sceneName){
        return Singleton<TSSceneManager>.Instance.activeSceneNames.Contains(sceneName);
    }
}
