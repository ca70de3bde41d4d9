/*
 * Declares interfaces for components that report a registered base class type, flag singleton
 * objects, or expose their GameObject and destroy callbacks with or without the object passed in.
 * Also declares the serializable sticker size enum that the alias at the top names.
 */
using StickerSize = Agens.Stickers.StickerSize;
public interface IRegisteredComponent
{
	System.Type GetRegisteredComponentBaseClassType();
}
internal interface ISingletonMonoBehaviour
{
	bool isSingletonObject { get; }
}
public interface IT6MonoInterface
{
	void AddDestroyedCallback(UnityEngine.Events.UnityAction Callback);
	void RemoveDestroyedCallback(UnityEngine.Events.UnityAction Callback);

	void AddDestroyedCallbackContext(UnityEngine.Events.UnityAction<IT6MonoInterface> Callback);
	void RemoveDestroyedCallbackContext(UnityEngine.Events.UnityAction<IT6MonoInterface> Callback);

	UnityEngine.GameObject GetObject();
}
namespace Agens.Stickers
{
	[System.Serializable]
	public enum StickerSize { Small, Medium, Large, };
}
