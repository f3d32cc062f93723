/*
 * Keeps one persistent Socket.IO connection to the game server and turns its named server events
 * into typed C# events. Connect reads the stored token, builds the socket, wires the connection
 * handlers and the event table, then starts connecting; the emit methods do nothing until
 * IsConnected is true. Incoming payloads go through Handle, which parses the first argument as
 * JSON into the matching data type and raises the event. The current game room id is remembered so
 * LeaveCurrentGame can leave it later, and Disconnect clears it.
 */
using UnityEngine;
using SocketIOClient;
using System;
using System.Collections.Generic;

/// <summary>
/// Singleton socket service for managing connection to game server
/// </summary>
public class SocketService : MonoBehaviour
{
    private static SocketService _instance;
    private SocketIOUnity socket;
    private string currentGameId = "";
    
    public static SocketService Instance
    {
        get
        {
            // Created on first access only in play mode; outside play mode this returns null when
            // no instance exists yet.
            if (_instance == null && Application.isPlaying)
            {
                GameObject go = new GameObject("SocketService");
                _instance = go.AddComponent<SocketService>();
                DontDestroyOnLoad(go);
            }
            return _instance;
        }
    }
    
    // Connection state
    public bool IsConnected { get; private set; } = false;
    
    // Events
    public event Action OnConnected;
    public event Action<string> OnDisconnected;
    public event Action<SessionStateData> OnSessionState;
    public event Action<SessionUpdateData> OnSessionUpdate;
    public event Action<CountdownData> OnCountdown;
    public event Action<ResultEventData> OnResult;
    public event Action<BetUpdateData> OnBetUpdate;
    public event Action<BetPlacedData> OnBetPlaced;
    public event Action<ErrorData> OnError;
    public event Action<LogoutData> OnUserLogout;
    public event Action<SessionStartData> OnSessionStart;
    public event Action<SessionEndData> OnSessionEnd;
    
    void Awake()
    {
        // The first instance to wake keeps the slot; any later copy destroys its own object, so
        // two connections never run side by side.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }
    
    /// <summary>
    /// Connect to the game server
    /// </summary>
    public void Connect(Action onConnected = null, Action<string> onError = null)
    {
        // A call while already connected builds no new socket and just reports success to this
        // caller.
        if (IsConnected)
        {
            onConnected?.Invoke();
            return;
        }
        
        string token = TokenManager.GetToken();
        // With no stored token no socket is created and only onError is called.
        if (string.IsNullOrEmpty(token))
        {
            onError?.Invoke("No authentication token found");
            return;
        }
        
        // The token travels in the Socket.IO auth payload; the client uses WebSocket only and
        // retries a dropped connection up to five times.
        var options = new SocketIOOptions
        {
            Auth = new Dictionary<string, string> { { "token", token } },
            Transport = SocketIOClient.Transport.TransportProtocol.WebSocket,
            Reconnection = true,
            ReconnectionDelay = 1000,
            ReconnectionAttempts = 5
        };
        
        // UnityThreadScope.Update delivers callbacks from Unity's update loop, so the handlers
        // below can touch Unity objects.
        socket = new SocketIOUnity(ApiConfig.BaseUrl, options, SocketIOUnity.UnityThreadScope.Update);
        
        socket.OnConnected += (sender, e) =>
        {
            // A socket that a later call replaced while it was still connecting or retrying is
            // closed once it connects, so its handlers don't fire beside the new one's.
            if (sender != socket)
            {
                ((SocketIO)sender).Dispose();
                return;
            }
            IsConnected = true;
            ProductionLogger.LogImportant("Socket connected");
            OnConnected?.Invoke();
            onConnected?.Invoke();
        };
        
        socket.OnDisconnected += (sender, e) =>
        {
            IsConnected = false;
            ProductionLogger.LogImportant("Socket disconnected: " + e);
            OnDisconnected?.Invoke(e ?? "Unknown");
        };
        
        socket.OnError += (sender, e) =>
        {
            Debug.LogError("Socket error: " + e);
            // This onError callback stays attached to the socket, so it can run for errors long
            // after connecting, not only for the first attempt.
            onError?.Invoke(e ?? "Unknown error");
        };
        
        RegisterEvents();
        socket.ConnectAsync();
    }
    
    /// <summary>
    /// Disconnect from the game server
    /// </summary>
    public void Disconnect()
    {
        if (socket == null)
            return;
        // IsConnected drops at once instead of waiting for the async disconnect, so emits stop
        // immediately; the socket object is kept until a later Connect replaces it.
        socket.DisconnectAsync();
        IsConnected = false;
        currentGameId = "";
    }
    
    /// <summary>
    /// Join a game room
    /// </summary>
    public void JoinGame(string gameId)
    {
        if (socket == null || !IsConnected)
            return;
        // Remembered so LeaveCurrentGame can leave this room without the caller tracking it.
        currentGameId = gameId;
        socket.EmitAsync("join-game", new object[] { new { gameId = gameId } });
    }
    
    /// <summary>
    /// Leave a game room
    /// </summary>
    public void LeaveGame(string gameId)
    {
        if (socket == null || !IsConnected)
            return;
        socket.EmitAsync("leave-game", new object[] { new { gameId = gameId } });
        if (currentGameId == gameId)
        {
            currentGameId = "";
        }
    }

    /// <summary>
    /// Leave the current game room (called when exiting gameplay scene)
    /// </summary>
    public void LeaveCurrentGame()
    {
        if (!string.IsNullOrEmpty(currentGameId))
        {
            LeaveGame(currentGameId);
        }
    }
    
    /// <summary>
    /// Place a bet via socket
    /// </summary>
    public void EmitPlaceBet(string sessionId, string betType, string betValue, float amount)
    {
        // When not connected the bet is not sent and the caller gets no failure signal from this
        // method.
        if (socket == null || !IsConnected)
            return;
        socket.EmitAsync("place-bet", new object[] { new {
            sessionId = sessionId,
            type = betType,
            value = betValue,
            amount = amount
        } });
    }
    
    private void RegisterEvents()
    {
        socket.On("session-state", (response) => Handle<SessionStateData>(response, OnSessionState));
        socket.On("session-update", (response) => Handle<SessionUpdateData>(response, OnSessionUpdate));
        socket.On("countdown", (response) => Handle<CountdownData>(response, OnCountdown));
        socket.On("result", (response) => Handle<ResultEventData>(response, OnResult));
        socket.On("bet-placed", (response) => Handle<BetPlacedData>(response, OnBetPlaced));
        // Both "error" and "bet-error" raise OnError with the same ErrorData shape.
        socket.On("error", (response) => Handle<ErrorData>(response, OnError));
        socket.On("bet-error", (response) => Handle<ErrorData>(response, OnError));
        socket.On("user-logout", (response) => Handle<LogoutData>(response, OnUserLogout));
        socket.On("session-start", (response) => Handle<SessionStartData>(response, OnSessionStart));
        socket.On("session-end", (response) => Handle<SessionEndData>(response, OnSessionEnd));
    }
    
    private void Handle<T>(SocketIOResponse response, Action<T> handler)
    {
        try
        {
            // Only the first event argument is read; a payload that fails to parse, or an
            // exception from a subscriber, is caught and logged so later events keep arriving.
            T data = JsonUtility.FromJson<T>(response.GetValue(0).ToString());
            handler?.Invoke(data);
        }
        catch (Exception e)
        {
            Debug.LogError($"Socket parse error: {e.Message}");
        }
    }
    
    void OnDestroy()
    {
        // A duplicate destroyed in Awake never made a socket, so Disconnect returns at once for
        // it.
        Disconnect();
    }
}
