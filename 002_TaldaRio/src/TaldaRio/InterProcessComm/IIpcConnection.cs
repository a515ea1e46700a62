using System;

namespace TaldaRio.InterProcessComm
{
    #region Enums

    /// <summary>
    /// Progress of a connection, from creation through read and write cycles to closing.
    /// </summary>
    public enum InterProcessConnectionState
    {
        NotSet,
        Error,
        Creating,
        Created,
        WaitingForClient,
        ConnectedToClient,
        ConnectingToServer,
        ConnectedToServer,
        Reading,
        ReadData,
        Writing,
        WroteData,
        Flushing,
        FlushedData,
        Disconnecting,
        Disconnected,
        Closing,
        Closed
    }

    #endregion

    /// <summary>
    /// A single endpoint of a process-to-process link, released through Dispose.
    /// </summary>
    public interface IInterProcessConnection : IDisposable
    {
        // Native handle for the connection
        int NativeHandle { get; }

        // Connect to the configured endpoint
        void Connect();

        // Close channel
        void Close();

        // Read a text string
        String Read();

        // Read a sequence of bytes
        byte[] ReadBytes();

        // Write a text string
        void Write(String text);

        // Write a sequence of bytes
        void WriteBytes(byte[] bytes);

        // Retrieve the state of the underlying connection
        InterProcessConnectionState GetState();
    }
}
