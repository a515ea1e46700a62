/*
 * Declares a disposable client channel that handles string, stream or object requests and creates
 * further channels.
 */
using System;
using System.IO;

namespace TaldaRio.InterProcessComm
{
    public interface IClientChannel : IDisposable
    {
        string HandleRequest(string request);
        string HandleRequest(Stream request);
        object HandleRequest(Object request);
        IClientChannel Create();
    }
}
