/*
 * Defines the saved-game API: opening a file with automatic or manual conflict resolution, reading
 * data, committing updates, listing, deleting and showing a selection UI, with results reported
 * through status enums. In manual mode the conflict callback gets a resolver along with both
 * conflicting metadata versions and their data.
 */
using GooglePlayGames.BasicApi.SavedGame;using System;using System.Collections.Generic;namespace GooglePlayGames.BasicApi.SavedGame{
public delegate void ConflictCallback(IConflictResolver resolver,ISavedGameMetadata original,byte[] originalData,ISavedGameMetadata unmerged,byte[] unmergedData);
/// <summary>
/// Values 0 to 5 choose which version wins when a file is opened with automatic resolution.
/// </summary>
public enum ConflictResolutionStrategy{UseLongestPlaytime= 0x00,UseOriginal= 0x01,UseUnmerged= 0x02,UseManual= 0x03,UseLastKnownGood= 0x04,UseMostRecentlySaved= 0x05,}
public interface IConflictResolver{void ChooseMetadata(ISavedGameMetadata chosenMetadata); void ResolveConflict(ISavedGameMetadata chosenMetadata,SavedGameMetadataUpdate metadataUpdate,byte[] updatedData);}
public interface ISavedGameClient{void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict,ConflictCallback conflictCallback,Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);void ShowSelectSavedGameUI(string uiTitle,uint maxDisplayedSavedGames,bool showCreateSaveUI,bool showDeleteSaveUI,Action<SelectUIStatus, ISavedGameMetadata> callback);void CommitUpdate(ISavedGameMetadata metadata,SavedGameMetadataUpdate updateForMetadata,byte[] updatedBinaryData,Action<SavedGameRequestStatus, ISavedGameMetadata> callback);void FetchAllSavedGames(DataSource source,Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback);void Delete(ISavedGameMetadata metadata);}
public interface ISavedGameMetadata{bool IsOpen {get; }string Filename{get;}string Description{get;}string CoverImageURL{get;}TimeSpan TotalTimePlayed{get;}DateTime LastModifiedTimestamp{get;}}
/// <summary>
/// Success is 1 and every failure is negative, so a check for greater than zero separates success
/// from every error.
/// </summary>
public enum SavedGameRequestStatus{Success= 1,TimeoutError= -1,InternalError= -2,AuthenticationError= -3,BadInputError= -4,}
/// <summary>
/// SavedGameSelected is 1 and UserClosedUI is 2, so both are positive, and a sign check alone does
/// not show that a game was chosen.
/// </summary>
public enum SelectUIStatus{SavedGameSelected = 1,UserClosedUI = 0x2,InternalError = -1,TimeoutError = -2,AuthenticationError = -3,BadInputError = -4}}
