using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TSGUI;

/// <summary>
/// GUI utilities.
/// </summary>
public class GUIUtil
{
    /// <summary>
    /// Sets the active.
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    /// <param name="state">If set to <c>true</c> state.</param>
    public static void SetActive(GameObject gameObject, bool state)
    {
        if (gameObject != null)
        {
            gameObject.SetActive(state);
        }
    }

    /// <summary>
    /// Sets the active.
    /// </summary>
    /// <param name="gameObjects">Game objects.</param>
    /// <param name="state">If set to <c>true</c> state.</param>
    public static void SetActive(GameObject[] gameObjects, bool state)
    {
        if (gameObjects == null)
        {
            return;
        }

        for (int i = 0; i < gameObjects.Length; ++i)
        {
            SetActive(gameObjects[i], state);
        }
    }

    /// <summary>
    /// Sets the active.
    /// </summary>
    /// <param name="monoBehaviour">Mono behaviour.</param>
    /// <param name="state">If set to <c>true</c> state.</param>
    public static void SetActive(MonoBehaviour monoBehaviour, bool state)
    {
        if (monoBehaviour != null)
        {
            monoBehaviour.gameObject.SetActive(state);
        }
    }

    /// <summary>
    /// Sets the image sprite.
    /// </summary>
    /// <param name="image">Image.</param>
    /// <param name="resourcePath">Resource path.</param>
    public static void LoadImageSprite(UnityEngine.UI.Image image, string resourcePath)
    {
        if (image != null)
        {
            image.sprite = TRResources.Load<Sprite>(resourcePath);
        }
    }

    /// <summary>
    /// Sets the image sprite.
    /// </summary>
    /// <param name="image">Image.</param>
    /// <param name="sprite">Sprite.</param>
    public static void SetImageSprite(UnityEngine.UI.Image image, Sprite sprite)
    {
        if (image != null)
        {
            image.sprite = sprite;
        }
    }

    /// <summary>
    /// Sets the image fill amount.
    /// </summary>
    /// <param name="image">Image.</param>
    /// <param name="fillAmount">Fill amount.</param>
    public static void SetImageFillAmount(Image image, float fillAmount)
    {
        if (image != null)
        {
            image.fillAmount = fillAmount;
        }
    }

    /// <summary>
    /// Sets the image color.
    /// </summary>
    /// <param name="image">Image.</param>
    /// <param name="color">Color.</param>
    public static void SetImageColor(Image image, Color color)
    {
        if (image != null)
        {
            image.color = color;
        }
    }
    
    /// <summary>
    /// Sets the text.
    /// </summary>
    /// <param name="textMesh">Text mesh.</param>
    /// <param name="text">Text.</param>
    public static void SetText(Text textMesh, string text)
    {
        if (textMesh != null)
        {
            textMesh.text = text;
        }
    }

    /// <summary>
    /// Sets the text.
    /// </summary>
    /// <param name="textMeshes">Text meshes.</param>
    /// <param name="text">Text.</param>
    public static void SetText(Text[] textMeshes, string text)
    {
        if (textMeshes != null && textMeshes.Length > 0)
        {
            for (int i = 0; i < textMeshes.Length; ++i)
            {
                SetText(textMeshes[i], text);
            }
        }
    }

    // Set text based on localization key.
    /// <summary>
    /// Sets the text localization.
    /// </summary>
    /// <param name="textMesh">Text mesh.</param>
    /// <param name="localizationKey">Localization key.</param>
    public static void SetTextLocalization(Text textMesh, string localizationKey)
    {
        // The translation is looked up even when textMesh is null.
        string trans = TSLocalization.GetTranslation(localizationKey);
        SetText(textMesh, trans);
    }

    /// <summary>
    /// Sets the text localization.
    /// </summary>
    /// <param name="textMeshes">Text meshes.</param>
    /// <param name="localizationKey">Localization key.</param>
    public static void SetTextLocalization(Text[] textMeshes, string localizationKey)
    {
        if (textMeshes != null && textMeshes.Length > 0)
        {
            // Looked up once and reused for every entry. An empty array skips the lookup.
            string trans = TSLocalization.GetTranslation(localizationKey);
            for (int i = 0; i < textMeshes.Length; ++i)
            {
                SetText(textMeshes[i], trans);
            }
        }
    }

    /// <summary>
    /// Sets the text font material.
    /// </summary>
    public static void SetTextFontMaterial(Text textMesh, Material fontMaterial)
    {
        if (textMesh != null)
        {
            textMesh.material = fontMaterial;
        }
    }

    /// <summary>
    /// Sets the text color.
    /// </summary>
    public static void SetTextColor(Text textMesh, Color color)
    {
        if (textMesh != null)
        {
            textMesh.color = color;
        }
    }

    /// <summary>
    /// Sets the text color.
    /// </summary>
    public static void SetTextColor(Text[] textMesh, Color color)
    {
        if (textMesh != null && textMesh.Length > 0)
        {
            for (int i = 0; i < textMesh.Length; ++i)
            {
                SetTextColor(textMesh[i], color);
            }
        }
    }

    /// <summary>
    /// Reverses the string.
    /// </summary>
    public static string ReverseString(string s)
    {
        // Reverses UTF-16 code units one by one. s must not be null.
        char[] arr = s.ToCharArray();
        Array.Reverse(arr);
    
        return new string(arr);
    }

    /// <summary>
    /// Checks whether the text contains Arabic glyphs.
    /// </summary>
    /// <returns><c>true</c>, if the text has arabic glyphs, <c>false</c> otherwise.</returns>
    /// <param name="text">Text.</param>
    public static bool HasArabicGlyphs(string text)
    {
        // text must not be null. An empty string returns false.
        char[] arr = text.ToCharArray();

        // The separator check must come before the first range check, because 1643 falls inside
        // 0x0600–0x06FF.
        foreach (char charInText in arr)
        {
            // The Arabic decimal separator is ignored.
            if (charInText == 1643) 
            {
                continue; 
            }
                
            // Arabic
		    if (charInText >= 0x0600 && charInText <= 0x06FF)
            {
                return true;
            }
            
            // Arabic Supplement 
            if (charInText >= 0x0750 && charInText <= 0x077F) 
            {
                return true;
            }

            // Arabic Presentation Forms A
            if (charInText >= 0xFB50 && charInText <= 0xFC3F)
            {
                return true;
            }

            // Arabic Presentation Forms B
            if (charInText >= 0xFE70 && charInText <= 0xFEFC) 
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// At most one count animation runs per Text. Starting a new one stops the old one.
    /// </summary>
    private static Dictionary<Text, Coroutine> activeTextCountAnimationCache = new Dictionary<Text, Coroutine>();
    public static Coroutine PlayTextCountAnimation(Text textComponent, float fromValue, float toValue, float duration, System.Func<float, string> toStringFunc = null)
    {
        if (textComponent == null)
        {
            return null;
        }
        
        // Unity cannot start a coroutine on an inactive object, so null is returned instead.
        if (!textComponent.IsActive())
        {
            return null;
        }

        // Without stopping the old routine, two coroutines would write the same text. The Remove
        // also keeps the Add below from throwing on a duplicate key.
        if (activeTextCountAnimationCache.ContainsKey(textComponent))
        {
            var activeCoroutine = activeTextCountAnimationCache[textComponent];
            if (activeCoroutine != null)
            {
                // Stopped on the same component that started it.
                textComponent.StopCoroutine(activeCoroutine);
            }
            
            activeTextCountAnimationCache.Remove(textComponent);
        }
        
        var animationCoroutine = textComponent.StartCoroutine(PlayTextCountAnimationRoutine(textComponent, fromValue, toValue, duration, toStringFunc));
        activeTextCountAnimationCache.Add(textComponent, animationCoroutine);
        return animationCoroutine;
    }

    static private IEnumerator PlayTextCountAnimationRoutine(Text textComponent, float fromValue, float toValue, float duration, System.Func<float, string> toStringFunc)
    {
        // Unscaled time keeps the counter running while Time.timeScale is 0.
        float startTime = Time.unscaledTime;
        float endTime = startTime + duration;
        
        while (Time.unscaledTime < endTime && textComponent != null)
        {
            // Progress runs from 0 toward 1. For example, 0.5 s into a 2 s run from 0 to 100 gives
            // 0.25 and shows 25. A zero or negative duration skips the loop and writes only the
            // final value.
            float progress = (Time.unscaledTime - startTime) / duration;
            float curValue = Mathf.Lerp(fromValue, toValue, progress);

            if (toStringFunc != null)
            {
                textComponent.text = toStringFunc(curValue);
            }
            else
            {
                textComponent.text = curValue.ToString();
            }
            
            yield return null;
        }
        
        // Writing toValue after the loop makes the text end exactly on it, whatever the last
        // frame's timing was.
        if (textComponent != null)
        {
            if (toStringFunc != null)
            {
                textComponent.text = toStringFunc(toValue);
            }
            else
            {
                textComponent.text = toValue.ToString();
            }
        }
        activeTextCountAnimationCache.Remove(textComponent);
    }
    
    /// <summary>
    /// Same scheme as the text counter, but for Image fill amounts. There is no active-state check
    /// here.
    /// </summary>
    private static Dictionary<Image, Coroutine> activeFillerAnimationCache = new Dictionary<Image, Coroutine>();
    public static Coroutine PlayFillerAnimation(Image imageComponent, float fromValue, float toValue, float duration)
    {
        if (imageComponent == null)
        {
            return null;
        }

        if (activeFillerAnimationCache.ContainsKey(imageComponent))
        {
            var activeCoroutine = activeFillerAnimationCache[imageComponent];
            if (activeCoroutine != null)
            {
                imageComponent.StopCoroutine(activeCoroutine);
            }
            
            activeFillerAnimationCache.Remove(imageComponent);
        }
        
        var animationCoroutine = imageComponent.StartCoroutine(PlayFillerAnimationRoutine(imageComponent, fromValue, toValue, duration));
        activeFillerAnimationCache.Add(imageComponent, animationCoroutine);
        return animationCoroutine;
    }
    /// <summary>
    /// Frame timing, zero duration and the final write behave as in the text routine.
    /// </summary>
    static private IEnumerator PlayFillerAnimationRoutine(Image imageComponent, float fromValue, float toValue, float duration)
    {
        float startTime = Time.unscaledTime;
        float endTime = startTime + duration;

        while (Time.unscaledTime < endTime && imageComponent != null)
        {
            float progress = (Time.unscaledTime - startTime) / duration;
            float curValue = Mathf.Lerp(fromValue, toValue, progress);
            
            imageComponent.fillAmount = curValue;

            yield return null;
        }
        
        if (imageComponent != null)
        {
            imageComponent.fillAmount = toValue;
        }

        activeFillerAnimationCache.Remove(imageComponent);
    }
}
