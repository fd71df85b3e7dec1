using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CefSharp;
using Xunit;

namespace Mist.Tests
{
  [Collection("Game")]
  public class CrashAndBrowserTests
  {
    readonly TestGame Game;
    public CrashAndBrowserTests(GameFixture fixture)
    {
      Game = fixture.Game;
      Game.Focus();
    }

    MainGame Main { get { return Game.MainGame; } }
    Assets Assets { get { return Game.Engine.Get<Assets>(); } }

    class Callback : IBeforeDownloadCallback { public void Continue(string path, bool showDialog) { } }

    [Fact]
    public void TheModsButtonOpensTheBrowserAndADownloadedZipBecomesAContentLibrary()
    {
      var menu = Game.Load("Game\\Menu.space");
      var precache = menu.FindDoodadByName("Mods").Get<ButtonPreCacheBrowserUrl>();
      Game.Click(menu.FindDoodadByName("Mods"));
      for (int i = 0; i < 200 && Main.CurrentLevelSpace.Archetype.Value.Identifier.FullLibraryName != "Game\\Mods.space"; ++i)
        Game.Frames(1, 0.05f);
      var precached = (CefSharp.OffScreen.ChromiumWebBrowser)typeof(ButtonPreCacheBrowserUrl).GetField("Chrome", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(precache);
      Assert.Equal("https://www.google.com", precached.Address);
      var page = Main.CurrentLevelSpace.FindDoodadByName("Browser");
      var browser = page.Get<Browser>();
      Assert.True(Cef.IsInitialized);
      Assert.Equal("https://www.google.com/", browser.Chrome.Address);
      var downloads = page.Get<ContentBrowser>();
      Assert.Same(downloads, browser.Chrome.DownloadHandler);

      var item = new DownloadItem { Id = 7, Url = "https://mods.invalid/Test%20Mod.zip" };
      downloads.OnBeforeDownload(null, item, new Callback());
      Assert.Equal(Path.Combine(AssetDirectories.UserContentDirectory, "Test Mod.zip"), item.FullPath);
      var files = Path.Combine(GameFixture.Home, "mod");
      Directory.CreateDirectory(files);
      File.WriteAllText(Path.Combine(files, "Hello.soundCue"), "SoundCueResource{Volume = [0.25]}\nMetaData{}\n");
      ZipFile.CreateFromDirectory(files, item.FullPath);
      item.IsComplete = true;
      item.PercentComplete = 100;
      downloads.OnDownloadUpdated(null, item, null);
      Game.Frames(2);
      try
      {
        Assert.Equal(0.25f, Assets.LoadRequiredResource<SoundCueResource>("Test Mod\\Hello.soundCue").Value.Volume);
        Assert.True(File.Exists(Path.Combine(AssetDirectories.UserContentDirectory, "Test Mod", "Hello.soundCue")));
      }
      finally { Assets.RemoveContentLibrary(new DirectoryInfo(Path.Combine(AssetDirectories.UserContentDirectory, "Test Mod"))); }

      var marker = Path.Combine(GameFixture.Home, "executed");
      var script = Path.Combine(GameFixture.Home, "execute.sh");
      File.WriteAllText(script, "#!/bin/sh\ntouch '" + marker + "'\n");
      Process.Start("chmod", "+x " + script).WaitForExit();
      var options = Options.GetOptions(Main.Activity);
      options.Screen = 0;
      Main.CurrentLevelSpace.FindDoodadByName("Web").Get<ButtonExecute>().Command = script;
      Game.Click(Main.CurrentLevelSpace.FindDoodadByName("Web"));
      Assert.Equal(1, options.Screen);
      for (int i = 0; i < 100 && !File.Exists(marker); ++i)
        Thread.Sleep(50);
      Assert.True(File.Exists(marker));
      Game.Load("Game\\Menu.space");
    }

    /// <summary>
    /// Starts the game as its own process, with its reports going through a proxy on this machine
    /// that reads the report and hangs up without an answer, and returns what was posted.
    /// </summary>
    static string PostedReport(ProcessStartInfo info, out Process game)
    {
      var proxy = new TcpListener(IPAddress.Loopback, 0);
      proxy.Start();
      info.UseShellExecute = false;
      info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port;
      game = Process.Start(info);
      var request = new StringBuilder();
      try
      {
        var accept = proxy.AcceptTcpClientAsync();
        Assert.True(accept.Wait(60000), "no report was sent");
        using (var client = accept.Result)
        {
          var stream = client.GetStream();
          stream.ReadTimeout = 5000;
          var buffer = new byte[65536];
          int read;
          while (!request.ToString().Contains("&Assemblies=") && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
            request.Append(Encoding.ASCII.GetString(buffer, 0, read));
        }
      }
      finally
      {
        proxy.Stop();
      }
      Assert.StartsWith("POST http://crash.example/crash.php", request.ToString());
      return request.ToString();
    }

    [Fact]
    public void ABadStateIsReportedToTheCrashAddressAndTheGameGoesOnWhenTheReportFails()
    {
      // A user options file with an out of range volume makes the menu's volume button throw.
      var home = Path.Combine(GameFixture.Home, "badstate");
      Directory.CreateDirectory(Path.Combine(home, "PixelSand", "Options"));
      File.WriteAllText(Path.Combine(home, "PixelSand", "Options", "Options.space"), "Space\n{\n  Options{Screen = [1] MusicVolume = [99]}\n}\nMetaData{}\n");
      var info = new ProcessStartInfo("mono", "Mist.exe -DrawBadState") { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, RedirectStandardOutput = true };
      info.EnvironmentVariables["HOME"] = home;
      Process game = null;
      try
      {
        var text = PostedReport(info, out game);
        foreach (var field in new[] { "&Message=Index+was+outside+the+bounds+of+the+array.", "&Os=", "&Machine=", "&Processors=", "&Stack=" })
          Assert.Contains(field, text);
        Thread.Sleep(3000);
        Assert.False(game.HasExited);
      }
      finally
      {
        if (game != null && !game.HasExited)
          game.Kill();
      }
      Assert.Contains("Exception: Index was outside the bounds of the array.", game.StandardOutput.ReadToEnd());
    }

    [Fact]
    public void AnUnhandledExceptionAtTheStartIsReportedAndEndsTheProgram()
    {
      // The game's folder as links, without its engine file: MistGame.Initialize throws outside any bad state.
      var copy = Path.Combine(GameFixture.Home, "noengine");
      Process.Start("cp", "-rs " + AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + " " + copy).WaitForExit();
      File.Delete(Path.Combine(copy, "Assets", "Core", "Default.engine"));
      var info = new ProcessStartInfo("mono", "Mist.exe") { WorkingDirectory = copy };
      info.EnvironmentVariables["HOME"] = Path.Combine(copy, "home");
      Process game = null;
      try
      {
        var text = PostedReport(info, out game);
        foreach (var field in new[] { "&Message=Value+cannot+be+null.", "&Machine=", "&CommandLine=", "&Stack=", "MistGame.Initialize" })
          Assert.Contains(field, text);
        // The upload fails without an answer; the handler then ends the program with Environment.Exit(-1).
        Assert.True(game.WaitForExit(30000));
        Assert.Equal(255, game.ExitCode);
      }
      finally
      {
        if (game != null && !game.HasExited)
          game.Kill();
      }
    }

    /// <summary>Builds a MistGame as a Steam build in its own domain, so the shared game keeps its engine.</summary>
    public class SteamStart : MarshalByRefObject
    {
      public string Run()
      {
        BuildUtilities.CurrentBuild = BuildType.Steam;
        string notice = null;
        DebugEx.OnDoNotify += (name, message, mode) => notice = name + " " + mode;
        using (new MistGame(false))
          new Engine().ThreadedEvents.ExecuteAllPending();
        return BuildUtilities.CurrentBuild + " " + notice;
      }
    }

    [Fact]
    public void ASteamBuildWithoutSteamCarriesOnAsNormalWithACriticalNotice()
    {
      var domain = AppDomain.CreateDomain("Steam", null, AppDomain.CurrentDomain.SetupInformation);
      try
      {
        var start = (SteamStart)domain.CreateInstanceAndUnwrap(typeof(SteamStart).Assembly.FullName, typeof(SteamStart).FullName);
        string result = null;
        var thread = new Thread(() => { try { result = start.Run(); } catch (Exception e) { result = e.Message; } });
        thread.Start();
        thread.Join();
        Assert.Equal("Normal Steam Critical", result);
      }
      finally { AppDomain.Unload(domain); }
    }
  }
}
