/*
 * Runs the built launcher as a process of its own, from a new folder with its own runtime.json,
 * and checks its three jobs: start, relay and exit, and the failure line with 2.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using Xunit;

public class LauncherTests {
  static readonly string Bridge = Path.Combine(AppContext.BaseDirectory, "bridge.js");

  static string Settings(string node, string script) {
    return JsonSerializer.Serialize(new { node, script, home = "/home", discoveryFile = "/discovery", electronRunAsNode = true, appManaged = true });
  }

  // Copies the launcher into a new folder, writes runtime.json there unless it is null, and runs it
  // with NODE_OPTIONS set, the given input and arguments; returns its exit code, output and error.
  static (int code, string output, string error) Run(string settings, string input, params string[] args) {
    var folder = Directory.CreateTempSubdirectory().FullName;
    foreach (var name in new[] { "Launcher.dll", "Launcher.runtimeconfig.json" }) File.Copy(Path.Combine(AppContext.BaseDirectory, name), Path.Combine(folder, name));
    if (settings != null) File.WriteAllText(Path.Combine(folder, "runtime.json"), settings);
    var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
    info.ArgumentList.Add(Path.Combine(folder, "Launcher.dll"));
    foreach (var arg in args) info.ArgumentList.Add(arg);
    info.Environment["NODE_OPTIONS"] = "--no-warnings";
    using var launcher = Process.Start(info);
    var error = launcher.StandardError.ReadToEndAsync();
    launcher.StandardInput.Write(input); launcher.StandardInput.Close();
    var output = launcher.StandardOutput.ReadToEnd();
    launcher.WaitForExit();
    return (launcher.ExitCode, output, error.Result);
  }

  [Fact]
  public void StartsRuntimeWithScriptArgumentsAndEnvironment() {
    var (code, _, error) = Run(Settings("node", Bridge), "", "one", "two \"words\"", "dir\\", "a\\\"b");
    Assert.Equal(0, code);
    Assert.Equal("""bridge {"args":["one","two \"words\"","dir\\","a\\\"b"],"env":{"ELECTRON_RUN_AS_NODE":"1","EVNOLIA_SYNC_HOME":"/home","EVNOLIA_SYNC_DISCOVERY_FILE":"/discovery","EVNOLIA_SYNC_APP_MANAGED":"1","NODE_OPTIONS":null}}""" + "\n", error);
  }

  [Fact]
  public void RelaysInputToChildAndItsOutputBack() {
    var (code, output, _) = Run(Settings("node", Bridge), "hello\nworld\n");
    Assert.Equal(0, code);
    Assert.Equal("hello\nworld\n", output);
  }

  [Fact]
  public void ReturnsChildExitCodeWithItsError() {
    var (code, _, error) = Run(Settings("node", "/missing/script.js"), "");
    Assert.Equal(1, code);
    Assert.Contains("Cannot find module", error);
  }

  [Theory]
  [InlineData(null, "FileNotFoundException")]
  [InlineData("/missing/runtime", "Win32Exception")]
  public void ReportsFailedLaunchWithTwo(string node, string type) {
    var (code, _, error) = Run(node == null ? null : Settings(node, Bridge), "");
    Assert.Equal(2, code);
    Assert.StartsWith("Native bridge launch failed: " + type + ": ", error);
  }
}
