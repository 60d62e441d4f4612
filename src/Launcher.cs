/*
 * Reads runtime.json beside the executable, starts the configured runtime with the quoted script
 * and caller arguments, and sets environment variables from the settings. Three pumps relay the
 * caller's input to the child and the child's output and error back. Main returns the child's exit
 * code, or 2 after printing any exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

internal class Launcher {
  /// <summary>
  /// Wraps the value in double quotes, backslash-escapes inner quotes and doubles the backslashes
  /// before a quote or the end, so a"b becomes "a\"b" and a\ becomes "a\\".
  /// </summary>
  static string Quote(string value) { return "\"" + Regex.Replace(Regex.Replace(value, @"(\\*)""", @"$1$1\"""), @"(\\+)\z", "$1$1") + "\""; }
  static async Task Pump(Stream source, Stream target) {
    byte[] buffer = new byte[8192];
    int read;
    // Copies until a read returns 0 at end of stream, flushing each chunk so data passes on at
    // once.
    while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0) { await target.WriteAsync(buffer, 0, read); await target.FlushAsync(); }
  }
  static int Main(string[] args) {
    try {
      HostRuntime runtime;
      using (var file = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runtime.json"))) runtime = (HostRuntime)new DataContractJsonSerializer(typeof(HostRuntime)).ReadObject(file);
      var arguments = Quote(runtime.script) + " " + string.Join(" ", Array.ConvertAll(args, Quote));
      var info = new ProcessStartInfo(runtime.node, arguments);
      info.UseShellExecute = false; info.CreateNoWindow = true; info.RedirectStandardInput = true; info.RedirectStandardOutput = true; info.RedirectStandardError = true;
      info.EnvironmentVariables.Remove("NODE_OPTIONS");
      if (runtime.electronRunAsNode) info.EnvironmentVariables["ELECTRON_RUN_AS_NODE"] = "1";
      if (!string.IsNullOrEmpty(runtime.home)) info.EnvironmentVariables["EVNOLIA_SYNC_HOME"] = runtime.home;
      if (!string.IsNullOrEmpty(runtime.discoveryFile)) info.EnvironmentVariables["EVNOLIA_SYNC_DISCOVERY_FILE"] = runtime.discoveryFile;
      if (runtime.appManaged) info.EnvironmentVariables["EVNOLIA_SYNC_APP_MANAGED"] = "1";
      Console.InputEncoding = new UTF8Encoding(false);
      using (Process child = Process.Start(info)) {
        Stream input = Console.OpenStandardInput(); Stream output = Console.OpenStandardOutput();
        // Closing the child's input after the caller's input ends gives the child end of file;
        // errors from closing are ignored.
        Task inputPump = Pump(input, child.StandardInput.BaseStream).ContinueWith(delegate { try { child.StandardInput.Close(); } catch { } });
        Task outputPump = Pump(child.StandardOutput.BaseStream, output);
        Task errorPump = Pump(child.StandardError.BaseStream, Console.OpenStandardError());
        // Waiting on both output pumps relays all remaining output before returning; the input
        // pump is not awaited.
        child.WaitForExit(); Task.WaitAll(outputPump, errorPump); return child.ExitCode;
      }
    } catch (Exception caught) { Console.Error.WriteLine("Native bridge launch failed: " + caught.GetType().Name + ": " + caught.Message); return 2; }
  }
}
