// Stand-in for the SocketIOUnity wrapper used with Unity (not the real one): the real
// SocketIOClient 3.0.6 client, whose OnConnected, OnDisconnected, OnError and On(...) handlers are
// run on the frame loop's thread through EngineHost.Post, as with UnityThreadScope.Update.
using System;
using System.Collections.Generic;
using System.Linq;
using SocketIOClient;
using UnityEngine;

public class SocketIOUnity : SocketIO
{
    public enum UnityThreadScope { Update }

    private readonly Dictionary<Delegate, Delegate> wrapped = new Dictionary<Delegate, Delegate>();

    public SocketIOUnity(string uri, SocketIOOptions options, UnityThreadScope unityThreadScope) : base(uri, options) { }

    public new event EventHandler OnConnected
    {
        add => base.OnConnected += Wrap(value, h => (s, e) => EngineHost.Post(() => h(s, e)));
        remove => base.OnConnected -= Unwrap(value);
    }

    public new event EventHandler<string> OnDisconnected
    {
        add => base.OnDisconnected += Wrap(value, h => (s, e) => EngineHost.Post(() => h(s, e)));
        remove => base.OnDisconnected -= Unwrap(value);
    }

    public new event EventHandler<string> OnError
    {
        add => base.OnError += Wrap(value, h => (s, e) => EngineHost.Post(() => h(s, e)));
        remove => base.OnError -= Unwrap(value);
    }

    // The payload is copied, so it stays readable after the socket's reader has moved on.
    public new void On(string eventName, Action<SocketIOResponse> callback)
    {
        base.On(eventName, response =>
        {
            var values = Enumerable.Range(0, response.Count).Select(i => response.GetValue(i).Clone()).ToList();
            var copy = new SocketIOResponse(values, this);
            EngineHost.Post(() => callback(copy));
        });
    }

    T Wrap<T>(T handler, Func<T, T> make) where T : Delegate
    {
        T w = make(handler);
        lock (wrapped) wrapped[handler] = w;
        return w;
    }

    T Unwrap<T>(T handler) where T : Delegate
    {
        lock (wrapped) return wrapped.Remove(handler, out Delegate w) ? (T)w : handler;
    }
}
