/*
 * Saves one profile object as JSON under the single PlayerPrefs key "Profile". Load creates a
 * fresh default instance when JSON parsing yields null.
 */
using UnityEngine;

public class T6LocalProfile
{
    public static void Save<T>(T Profile)
    {
        string Serialized = JsonUtility.ToJson(Profile);
        PlayerPrefs.SetString("Profile",Serialized);
    }

    public static T Load<T>()
    {
        string Serialized = PlayerPrefs.GetString("Profile");
        T Profile = JsonUtility.FromJson<T>(Serialized);
        if(Profile == null)
            Profile = System.Activator.CreateInstance<T>();
        return Profile;
    }
}
