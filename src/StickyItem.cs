using UnityEngine;

/// <summary>
/// A splatter stuck on a ride by a sticky destructible; it stays for the given time and then
/// removes itself.
/// </summary>
public class StickyItem : MonoBehaviour
{
    private float timeLeft;
    private bool isPlaying;

    public void Play(float duration)
    {
        timeLeft = duration;
        isPlaying = true;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        if (!isPlaying)
            return;

        timeLeft -= Time.deltaTime;
        if (timeLeft <= 0f)
        {
            isPlaying = false;
            Destroy(gameObject);
        }
    }
}
