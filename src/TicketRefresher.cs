using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Hands out tickets over time in the background, one per refresh interval, while the player is
/// below the maximum.
/// </summary>
public class TicketRefresher : Singleton<TicketRefresher>
{
    public static readonly string C_ticket_timed_refresh = "ticket_timed_refresh";

    // The routine that checks if we need to refresh our tickets
    private Coroutine ticketRefreshCheckRoutine;

    private ParsedDataSheet DataSheet { get { return GameController.DataSheet; } }
    private PlayerData PlayerData { get { return GameController.PlayerData; } }

    private void Start()
    {
        StartTicketRefreshCheck();
    }

    /// <summary>
    /// Will check if we need tickets, but only if we don't already have our maximum of them
    /// </summary>
    private void StartTicketRefreshCheck()
    {
        if (ticketRefreshCheckRoutine != null)
        {
            StopCoroutine(ticketRefreshCheckRoutine);   
        }
        // Restarting replaces any running loop, so focus changes never leave two loops counting
        // tickets.
        ticketRefreshCheckRoutine = StartCoroutine(TicketRefreshCheckRoutine());
    }

    private IEnumerator TicketRefreshCheckRoutine()
    {
        while (DataSheet == null || PlayerData == null)
        {
            // Wait for the data to be initialized
            yield return null;
        }

        yield return CoroutineUtil.WaitForSeconds(0.1f);
        TimeSpan ticketRefreshInterval = DataSheet.CooldownTimes.GetTimeById(C_ticket_timed_refresh);
        // A missing or zero interval is raised to one second so the catch-up loop below always
        // ends.
        if (ticketRefreshInterval.TotalSeconds <= 0)
        {
            ticketRefreshInterval = new TimeSpan(0, 0, 1);
        }

        while (true)
        {
            var hasMaxTickets = PlayerData.Currencies.HasEnoughTicketsForValue(PlayerData.Experience.PlayerMaxTickets);
            while (hasMaxTickets)
            {
                // Don't update cool down when we've got max tickets (very important for client server merge code)
                PlayerData.CooldownTimes.SetCooldownUtcNow(C_ticket_timed_refresh);
                yield return CoroutineUtil.WaitForSecondsRealtime(1.0f);
                hasMaxTickets = PlayerData.Currencies.HasEnoughTicketsForValue(PlayerData.Experience.PlayerMaxTickets);
            }

            // Check if we need to generate some tickets
            int cooldownTimeLeft = PlayerData.CooldownTimes.GetTimeLeftInSecondsOnCooldown(C_ticket_timed_refresh);

            if (cooldownTimeLeft <= 0)
            {
                PlayerData.CooldownTimes.SetCooldownUtcNow(C_ticket_timed_refresh);

                // We start off with 1, as we also received the current second
                int ticketsToReceive = 1;

                // We're missing some ticket time, so we should generate tickets
                while (cooldownTimeLeft <= -(int)ticketRefreshInterval.TotalSeconds)
                {
                    // E.g. with a 600 s interval and -1300 s left, two steps bring it to -100,
                    // giving 3 tickets in total.
                    cooldownTimeLeft += (int)ticketRefreshInterval.TotalSeconds;
                    ticketsToReceive++;
                    // Yields once per step so a long time away does not block a single frame.
                    yield return null;
                }
                
                // Send over the tickets to get them accounted for
                PlayerData.Currencies.AddTickets(ticketsToReceive, SpilWalletUtil.Reason_AutomaticTicketRefill, string.Empty, true);

                SpilWalletUtil.SendWalletEvent(SpilWalletUtil.Reason_AutomaticTicketRefill);
            }

            yield return CoroutineUtil.WaitForSecondsRealtime(0.5f);
        }
    }

    /// <summary>
    /// Regaining focus restarts the check, so time spent away is caught up at once.
    /// </summary>
    private void OnApplicationFocus(bool isFocused)
    {
        if (!isFocused)
        {
            return;
        }

        StartTicketRefreshCheck();
    }

    /// <summary>
    /// Time until the next ticket as MM:SS.
    /// </summary>
    public string GetRefreshTimeLeft()
    {
        int timeLeft = PlayerData.CooldownTimes.GetTimeLeftInSecondsOnCooldown(C_ticket_timed_refresh);
        return TimeToStringUtil.SecondsToStringMMSS(timeLeft);
    }
}
