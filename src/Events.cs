/*
 * Declares event visibility and a client that fetches all events or one event by id through
 * callbacks, and that increments an event by a given step count.
 */
using System;using System.Collections.Generic;using System.Linq;using System.Text;namespace GooglePlayGames.BasicApi.Events{public enum EventVisibility{Hidden = 1,Revealed = 2}
public interface IEventsClient{void FetchAllEvents(DataSource source,System.Action<ResponseStatus,List<IEvent>> callback);void FetchEvent (DataSource source,string eventId,System.Action<ResponseStatus,IEvent> callback);void IncrementEvent(string eventId,uint stepsToIncrement); 
}
}
