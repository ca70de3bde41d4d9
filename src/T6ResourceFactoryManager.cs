using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Resource factory manager.
/// Factories are used as containers between resource management and callback control.
/// A factory wraps unity functions, such as Resources, AssetBundle, or just get sprite from URL.
/// </summary>
public class T6ResourceFactoryManager : Singleton<T6ResourceFactoryManager> 
{
    /// <summary>
    /// URL sprite factory
    /// </summary>
    public T6URLSpriteFactory<Sprite> URLSpriteFactory = new T6URLSpriteFactory<Sprite>();
}
