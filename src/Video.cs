/*
 * Video capture interfaces: a listener for overlay state changes, and a client that queries
 * capture capabilities, state and availability, shows the overlay, and registers or unregisters
 * the overlay listener.
 */
using System;namespace GooglePlayGames.BasicApi.Video{public interface CaptureOverlayStateListener{void OnCaptureOverlayStateChanged(VideoCaptureOverlayState overlayState);}
public interface IVideoClient{void GetCaptureCapabilities(Action<ResponseStatus,VideoCapabilities> callback);void ShowCaptureOverlay();void GetCaptureState(Action<ResponseStatus,VideoCaptureState> callback);void IsCaptureAvailable(VideoCaptureMode captureMode,Action<ResponseStatus,bool> callback);bool IsCaptureSupported();void RegisterCaptureOverlayStateChangedListener(CaptureOverlayStateListener listener);void UnregisterCaptureOverlayStateChangedListener();}}
