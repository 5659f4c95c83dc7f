using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MelteBex.Components.EAAddinFramework.v202601.Proxy
{
    /// <summary>
    /// What the proxy collects while it starts, for EA's "Proxy" output tab. Info is filled from
    /// other threads too (the add-in's output handler).
    /// </summary>
    public class ProxyLog
    {
        public ConcurrentQueue<string> Info { get; } = new ConcurrentQueue<string>();

        public List<Exception> StartErrors { get; } = new List<Exception>();
    }
}
