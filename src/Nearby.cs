/*
 * Result codes for Nearby setup, plus listeners for found or lost endpoints and for incoming
 * messages or disconnections.
 */
using System;namespace GooglePlayGames.BasicApi.Nearby{public enum InitializationStatus{Success= 0,VersionUpdateRequired= 1,InternalError= 2}
public interface IDiscoveryListener{void OnEndpointFound(EndpointDetails discoveredEndpoint); void OnEndpointLost(string lostEndpointId);}
public interface IMessageListener{void OnMessageReceived(string remoteEndpointId, byte[] data, bool isReliableMessage);void OnRemoteEndpointDisconnected(string remoteEndpointId);}}
