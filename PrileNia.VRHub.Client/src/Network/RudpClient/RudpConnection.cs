/*
 * Wraps a ReliableUdpSocket as an INetworkConnection. The constructor sets a socket timeout and
 * captures the socket's stream. Start runs the client handler's connect, connection and disconnect
 * callbacks on a new thread. Read and Write run caller delegates under separate locks, log and
 * swallow their exceptions, and do nothing once shutdown has disabled them. Shutdown runs its
 * teardown once, whether Disconnect or the end of the handler thread triggers it. It disables
 * writes, shuts socket output and input, disables reads, then closes the stream and the socket,
 * logging each failed step without stopping.
 */
using System;
using System.IO;
using System.Threading;
using PrileNia.VRHub.Client.Utilities.Logging;
using Jalmemex.VRHub.Client.Network.Rudp;

namespace PrileNia.VRHub.Client.Network.RudpClient
{
    public class RudpConnection : INetworkConnection
    {
        private static readonly ILogger logger = LoggerFactory.GetLogger();

        private ReliableUdpSocket socket;
        private NetworkClientHandler networkClientHandler;

        private Stream stream;

        private Thread thread;
        private bool shutdownInitiated;

        private bool readEnabled = true;
        private Object readLock = new Object();

        private bool writeEnabled = true;
        private Object writeLock = new Object();

        internal RudpConnection(ReliableUdpSocket socket, NetworkClientHandler networkClientHandler)
        {
            this.socket = socket;
            this.networkClientHandler = networkClientHandler;

            // The timeout value is 10 * 1000; if setting it throws, the failure is logged as a
            // warning and construction continues.
            SetSocketParameter(() => socket.SoTimeout = 10 * 1000, "SoTimeout");

            stream = socket.Stream;
        }

        internal void Start()
        {
            // Whatever HandleConnect or HandleConnection throws is logged at debug level; the
            // finally block runs HandleDisconnect and then Shutdown in either case.
            thread = new Thread(() =>
            {
                try
                {
                    networkClientHandler.HandleConnect(this, this);
                    networkClientHandler.HandleConnection(this, this);
                }
                catch (Exception exception)
                {
                    logger.Debug("Unknown exception during connection handling", exception);
                }
                finally
                {
                    networkClientHandler.HandleDisconnect(this, this);
                    Shutdown();
                }
            });
            thread.Start();
        }

        public virtual Stream Stream
        {
            get
            {
                return stream;
            }
        }

        /// <summary>
        /// Returns default(T) when reads are disabled or the delegate throws, so callers can't tell
        /// those cases from a genuine default result. Holding readLock makes Shutdown's
        /// read-disable wait for a read in progress.
        /// </summary>
        public T Read<T>(ReadDelegate<T> readDelegate)
        {
            lock (readLock)
            {
                if (readEnabled)
                {
                    try
                    {
                        return readDelegate();
                    }
                    catch (Exception exception)
                    {
                        logger.Debug("Exception during connection read", exception);
                    }
                }
            }

            return default(T);
        }

        /// <summary>
        /// After shutdown the delegate is silently skipped; while enabled, any exception it throws
        /// is logged rather than passed to the caller.
        /// </summary>
        public void Write(WriteDelegate writeDelegate)
        {
            lock (writeLock)
            {
                if (writeEnabled)
                {
                    try
                    {
                        writeDelegate();
                    }
                    catch (Exception exception)
                    {
                        logger.Debug("Exception during connection write", exception);
                    }
                }
            }
        }

        public void Disconnect()
        {
            // The handler thread's finally block also calls Shutdown; the shutdownInitiated flag
            // makes the later of the two calls return at once.
            Shutdown();

            // Waits for the handler thread, unless called from it.
            if (Thread.CurrentThread != thread)
            {
                // Joining blocks until HandleDisconnect and the thread's own Shutdown call have
                // finished.
                thread.Join();
            }
        }

        private void SetSocketParameter(WriteDelegate socketParameterDelegate, String parameter)
        {
            try
            {
                socketParameterDelegate();
            }
            catch (Exception exception)
            {
                logger.Warn("Unable to set socket parameter: " + parameter, exception);
            }
        }

        /// <summary>
        /// Runs one teardown step and logs its failure as a warning, so the following steps still
        /// run.
        /// </summary>
        private void Shutdown(Action shutdownAction, String description)
        {
            try
            {
                shutdownAction();
            }
            catch (Exception exception)
            {
                logger.Warn("Unable to shutdown: " + description, exception);
            }
        }

        protected virtual void Shutdown()
        {
            // The check and the write-disable happen under writeLock: only the first caller
            // proceeds, and it first waits for any in-flight Write to finish.
            lock (writeLock)
            {
                if (shutdownInitiated)
                {
                    return;
                }
                shutdownInitiated = true;
                
                writeEnabled = false;
            }

            // Socket input is shut before readLock is taken, so a read blocked on the socket can
            // end before Shutdown waits for that lock.
            Shutdown(() => socket.ShutdownOutput(), "socket.ShutdownOutput()");
            Shutdown(() => socket.ShutdownInput(), "socket.ShutdownInput()");

            lock (readLock)
            {
                readEnabled = false;
            }

            // The stream captured in the constructor is closed only if socket.Stream gave a
            // non-null value.
            if (stream != null)
            {
                Shutdown(() => stream.Close(), "stream.Close()");
            }

            Shutdown(() => socket.Close(), "socket.Close()");
        }
    }
}
