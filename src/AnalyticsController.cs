/*
 * Reports gameplay events to Unity Analytics through static wrappers that keep no state. Game
 * start, level start and chat messages use the library's built-in events. Player death, tower
 * destruction, model choice and network errors are sent as custom named events, each carrying a
 * small parameter dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using TwoWorldsProject;
using UnityEngine.Analytics;

public static class AnalyticsController
{
    public static void GameStart()
    {
        AnalyticsEvent.GameStart();
    }


    public static void LoadGame()
    {
        // Any game load is reported as level 1 starting, whatever is being loaded.
        AnalyticsEvent.LevelStart(1);
    }


    public static void PlayerDead(int id)
    {
        string name = "player_dead";
        // The dictionary keys become the parameter names attached to the custom event.
        var parameters = new Dictionary<string, object>();
        parameters.Add("id", id);
        AnalyticsEvent.Custom(name, parameters);
    }


    public static void DestroyTower(int id)
    {
        string name = "destroy_tower";
        var parameters = new Dictionary<string, object>();
        parameters.Add("id", id);
        AnalyticsEvent.Custom(name, parameters);
    }


    public static void Message(int playerId, string message)
    {
        AnalyticsEvent.ChatMessageSent();
    }


    public static void ChosePlayerModel(int modelType)
    {
        string name = "select_model";
        var parameters = new Dictionary<string, object>();
        parameters.Add("type", modelType);
        AnalyticsEvent.Custom(name, parameters);
    }


    public static void Error(ErrorType type, string details)
    {
        string name = "network_error";
        var parameters = new Dictionary<string, object>();
        parameters.Add("type", type);
        parameters.Add("details", details);
        AnalyticsEvent.Custom(name, parameters);
    }
}
