// Stand-in for the Steam client and back end (Steamworks.NET API), so the game's scripts run without
// Steam. This file: callback and call-result registration, and the two queues that deliver them.
// Registrations and queues live in SteamBackend's state (non-generic static), so they are reset
// with the other statics between sessions.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    internal interface ISteamCallbackSink
    {
        void Deliver(object data);
    }

    internal interface ISteamCallResultSink
    {
        void Deliver(object data, bool ioFailure);
    }

    /// <summary>One item waiting in a queue: a callback (call = 0) or the result of one API call.</summary>
    internal class SteamPending
    {
        public object data;
        public ulong call;
        public Action onDeliver;
    }

    /// <summary>A handler for every callback of type T posted to either queue.</summary>
    public class Callback<T> : ISteamCallbackSink, IDisposable
    {
        private Action<T> m_Func;
        private bool m_Registered;

        public static Callback<T> Create(Action<T> func)
        {
            Callback<T> callback = new Callback<T>();
            callback.m_Func = func;
            callback.Register();
            return callback;
        }

        private void Register()
        {
            List<ISteamCallbackSink> list;
            Dictionary<Type, List<ISteamCallbackSink>> all = SteamBackend.S.callbacks;
            if (!all.TryGetValue(typeof(T), out list))
                all[typeof(T)] = list = new List<ISteamCallbackSink>();
            list.Add(this);
            m_Registered = true;
        }

        public void Unregister()
        {
            List<ISteamCallbackSink> list;
            if (m_Registered && SteamBackend.S.callbacks.TryGetValue(typeof(T), out list))
                list.Remove(this);
            m_Registered = false;
        }

        public void Dispose()
        {
            Unregister();
        }

        void ISteamCallbackSink.Deliver(object data)
        {
            if (m_Registered && m_Func != null)
                m_Func((T)data);
        }
    }

    /// <summary>Waits for the result of the one API call given to Set.</summary>
    public class CallResult<T> : ISteamCallResultSink, IDisposable
    {
        private Action<T, bool> m_Func;
        private ulong m_hAPICall;

        public static CallResult<T> Create(Action<T, bool> func = null)
        {
            CallResult<T> result = new CallResult<T>();
            result.m_Func = func;
            return result;
        }

        public void Set(SteamAPICall_t hAPICall, Action<T, bool> func = null)
        {
            if (func != null)
                m_Func = func;
            Cancel();
            m_hAPICall = hAPICall.m_SteamAPICall;
            if (m_hAPICall != 0)
                SteamBackend.S.callResults[m_hAPICall] = this;
        }

        public void Cancel()
        {
            ISteamCallResultSink sink;
            Dictionary<ulong, ISteamCallResultSink> all = SteamBackend.S.callResults;
            if (m_hAPICall != 0 && all.TryGetValue(m_hAPICall, out sink) && sink == this)
                all.Remove(m_hAPICall);
            m_hAPICall = 0;
        }

        public void Dispose()
        {
            Cancel();
        }

        void ISteamCallResultSink.Deliver(object data, bool ioFailure)
        {
            m_hAPICall = 0;
            if (m_Func != null)
                m_Func((T)data, ioFailure);
        }
    }

    internal static class SteamDispatch
    {
        public const int Client = 0, Server = 1, None = -1;

        /// <summary>Queues a callback (call 0) or a call result on a queue; None drops it.</summary>
        public static void Post(int queue, object data, ulong call = 0, Action onDeliver = null)
        {
            if (queue == None)
                return;
            SteamPending p = new SteamPending();
            p.data = data;
            p.call = call;
            p.onDeliver = onDeliver;
            SteamBackend.S.queues[queue].Enqueue(p);
        }

        /// <summary>Delivers, in order, what was in the queue when called; later posts wait for the next run.</summary>
        public static void Run(int queue)
        {
            int count = SteamBackend.S.queues[queue].Count;
            for (int i = 0; i < count; i++)
            {
                Queue<SteamPending> q = SteamBackend.S.queues[queue];
                if (q.Count == 0)
                    return;
                SteamPending p = q.Dequeue();
                if (p.onDeliver != null)
                    p.onDeliver();
                if (p.call != 0)
                {
                    ISteamCallResultSink sink;
                    if (SteamBackend.S.callResults.TryGetValue(p.call, out sink))
                    {
                        SteamBackend.S.callResults.Remove(p.call);
                        sink.Deliver(p.data, false);
                    }
                }
                else
                {
                    List<ISteamCallbackSink> list;
                    if (SteamBackend.S.callbacks.TryGetValue(p.data.GetType(), out list))
                    {
                        foreach (ISteamCallbackSink sink in list.ToArray())
                            sink.Deliver(p.data);
                    }
                }
            }
        }
    }
}
