/*
 * Launches a backend executable with redirected standard output and waits until it prints a line
 * beginning with the backend response marker followed by a channel address. The output handler
 * completes a shared TaskCompletionSource with that address, or faults it if the announced address
 * is blank or output ends first. The awaited address and the new process id are then passed to
 * StartEventSender, which wraps a MessageRequester in an EAEventSender. Progress is written both
 * to FileLogger and to the ProxyLog Info queue.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using MelteBex.Components.EAAddinFramework.v202601.Contracts.Pipe;
using MelteBex.Components.Messaging.v202601.Contracts.Pipe;
using MelteBex.Components.Messaging.v202601.Contracts;
using MelteBex.Components.Messaging.v202601;
using MelteBex.Components.MessagingFramework.v202601.Contracts;

namespace MelteBex.Components.EAAddinFramework.v202601.Proxy
{
   public static class AddinStarter
   {
      /// <summary>
      /// When processStarter is null, Process.Start is used; otherwise the delegate must start the
      /// given process and report whether it did.
      /// </summary>
      public static async Task<EAEventSender> StartAndConnectAsync(Func<Process, bool> processStarter, string addinExe, ProxyLog log, bool createWindow = false, TimeSpan connectTimeout = default)
      {
         FileLogger.AddLogEntry($"StartAddinServerAsync: Starting Addin Server {addinExe}", "Normal", "StartAddinServer");
         try
         {
            // A missing file throws before any process exists; the finally block still writes its
            // closing log entry.
            if (!File.Exists(addinExe))
               throw new FileNotFoundException("Addin Server not found at " + addinExe);
            // Start Addin Server Process
            Process addinProcess = new Process();
            // UseShellExecute must be false for RedirectStandardOutput to be allowed.
            addinProcess.StartInfo = new ProcessStartInfo
            {
               FileName = addinExe,
               WorkingDirectory = Path.GetDirectoryName(addinExe),
               CreateNoWindow = !createWindow,
               UseShellExecute = false,
               RedirectStandardOutput = true
            };
            // The first announcement, blank announcement or end of output settles this task; the
            // TrySet calls make every later outcome a no-op.
            var resultTcs = new TaskCompletionSource<string>();
            addinProcess.OutputDataReceived += (s, e) =>
            {
               FileLogger.AddLogEntry($"Addin Output: {e.Data}", "Verbose", "StartAddinServer");
               // if the output is not empty, log it
               if (!string.IsNullOrEmpty(e.Data))
               {
                  var output = e.Data;
                  FileLogger.AddLogEntry(output ?? "", "Verbose", "StartAddinServer");
                  log.Info.Enqueue($"Output: {output}");
                  // Lines without the marker are only logged. For a marker line ending in " pipeA
                  // ", every marker occurrence is removed and the rest trimmed, giving "pipeA".
                  if (output.StartsWith(Constants.AddinBackendResponse))
                  {
                     // Pass response to the message requester
                     var clientFromServerChannel = output.Replace(Constants.AddinBackendResponse, "").Trim();
                     if (!string.IsNullOrWhiteSpace(clientFromServerChannel))
                     {
                        FileLogger.AddLogEntry("Addin Name Pipe", "Verbose", "StartAddinServer");
                        resultTcs.TrySetResult(clientFromServerChannel);
                     }
                     else
                     {
                        FileLogger.AddLogEntry("Addin Output is empty", "Verbose", "StartAddinServer");
                        log.Info.Enqueue("Output is empty");
                        // A marker with nothing after it faults the task, so the await below
                        // throws instead of connecting.
                        resultTcs.TrySetException(new Exception("Output is empty"));
                     }

                  }
               }
               // A null line means the output has ended, so the backend exited without announcing
               // its channel. This faults the task, and the await below rethrows the exception.
               else if (e.Data == null)
               {
                  resultTcs.TrySetException(new Exception($"Addin Server {addinExe} ended without announcing its channel"));
               }
            };
            bool started;
            if (processStarter != null)
               started = processStarter(addinProcess);
            else
               started = addinProcess.Start();
            // A process that never ran has no exit code.
            if (!started)
            {
               FileLogger.AddLogEntry($"Failed to start Addin Server {addinExe}.", "Normal", "StartAddinServer");
               log.Info.Enqueue($"Failed to start Addin Server {addinExe}.");
            }
            else
            {
               // HasExited is a snapshot; a process exiting later is caught by the end-of-output
               // branch of the handler.
               if (addinProcess.HasExited)
               {
                  FileLogger.AddLogEntry($"Failed to start Addin Server {addinExe}. (Exit Code: {addinProcess.ExitCode})", "Normal", "StartAddinServer");
                  log.Info.Enqueue($"Failed to start Addin Server {addinExe}. (Exit Code: {addinProcess.ExitCode})");
               }
               else
               {
                  FileLogger.AddLogEntry($"Started Addin Server {addinExe}", "Normal", "StartAddinServer");
                  log.Info.Enqueue($"Started Addin Server {addinExe}");
               }
            }

            // Output events only begin after this call, so the handler is attached and the process
            // started first.
            addinProcess.BeginOutputReadLine();
            // connectTimeout is not applied to this wait; it only reaches the MessageRequester
            // created afterwards.
            var addr = await resultTcs.Task.ConfigureAwait(false);
            return StartEventSender(addr, addinProcess.Id, connectTimeout);
         }
         finally
         {
            FileLogger.AddLogEntry($"StartAddinServerAsync: Starting Addin Server {addinExe} finished", "Normal", "StartAddinServer");
         }
      }


      /// <summary>
      /// addinProcessId defaults to -1 when the caller has no process id, for example when
      /// connecting to an already running backend.
      /// </summary>
      public static EAEventSender StartEventSender(string address, int addinProcessId = -1, TimeSpan connectTimeout = default)
      {
         return new EAEventSender(new MessageRequester(address, connectTimeout), addinProcessId);
      }
   }
}
