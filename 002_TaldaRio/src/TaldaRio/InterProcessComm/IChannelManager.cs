/*
 * Declares a channel manager's start and stop, request handling, a Listen flag, wake-up and
 * server-channel removal.
 */
using System;

namespace TaldaRio.InterProcessComm
{
    public interface IChannelManager
    {
        void Initialize();
        void Stop();
        string HandleRequest(string request);
        Boolean Listen { get; set; }
        void WakeUp();
        void RemoveServerChannel(object param);
    }
}
