/*
 * InitializeAsFirstInstance must run first, because it sets the mutex and pipe name that the other
 * members use. The first instance starts a background listener that accepts one pipe connection at
 * a time, reads the sender's text up to its end, splits it on newlines and hands the list to the
 * application on its dispatcher. A later instance writes its own arguments to the pipe and gets
 * false back. Cleanup stops the listener and releases the mutex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// Lets only one instance of the application run per user: the first instance owns a named
    /// mutex and listens on a named pipe; a later launch sends its command line through the pipe
    /// to the first instance (ISingleInstanceApp.SignalExternalCommandLineArgs) and quits.
    /// </summary>
    public static class SingleInstance<TApplication>
        where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex _mutex;
        private static string _pipeName;
        private static CancellationTokenSource _cancellation;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            // For example, uniqueName "Studio" and user "user1" give the mutex "Studio_user1" and
            // the pipe "Studio_user1_pipe".
            var key = uniqueName + "_" + Environment.UserName;
            _pipeName = key + "_pipe";
            _mutex = new Mutex(true, key, out var firstInstance);

            if (firstInstance)
            {
                _cancellation = new CancellationTokenSource();
                // As a background thread, the listener does not keep the process alive at exit.
                new Thread(() => Listen(_cancellation.Token)) { IsBackground = true }.Start();
            }
            else
            {
                // GetCommandLineArgs includes the executable path as its first element, so the
                // receiving instance gets that too.
                SignalFirstInstance(Environment.GetCommandLineArgs());
            }

            return firstInstance;
        }

        public static void Cleanup()
        {
            _cancellation?.Cancel();
            // Only the first instance created _cancellation, and only it owns the mutex to
            // release.
            if (_cancellation != null)
            {
                _mutex?.ReleaseMutex();
            }

            _mutex?.Dispose();
            _mutex = null;
        }

        private static void SignalFirstInstance(IList<string> args)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out))
                {
                    client.Connect(3000);
                    // Disposing the writer flushes and closes the pipe, which ends ReadToEnd in
                    // the listener.
                    using (var writer = new StreamWriter(client))
                    {
                        writer.Write(string.Join("\n", args));
                    }
                }
            }
            catch (Exception e) when (e is TimeoutException || e is IOException)
            {
                // The first instance is shutting down or not listening: the arguments are dropped.
            }
        }

        private static void Listen(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using (var server = new NamedPipeServerStream(_pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        // Cancelling the token throws OperationCanceledException here, which ends
                        // the listener thread.
                        server.WaitForConnectionAsync(token).Wait(token);
                        using (var reader = new StreamReader(server))
                        {
                            var args = reader.ReadToEnd().Split('\n').ToList();
                            var app = Application.Current;
                            // BeginInvoke queues the call on the UI thread without waiting, so the
                            // listener returns to accepting the next connection.
                            app?.Dispatcher.BeginInvoke(new Action(() => ((TApplication)app).SignalExternalCommandLineArgs(args)));
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
