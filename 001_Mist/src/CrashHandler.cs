using System;
using System.Management;
using System.Net;
using System.Collections.Specialized;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.IO;
using System.IO.Compression;
using Microsoft.Win32;

namespace Mist
{
	/// <summary>
	/// Hooks AppDomain unhandled exceptions when constructed; Dispose removes the hook.
	/// </summary>
	public class CrashHandler : IDisposable
	{
		public string Url = "http://crash.example/crash.php";
		public string CustomVersion;
		public string CustomData;

		Stopwatch Timer = new Stopwatch();
		public CrashHandler()
		{
			Timer.Start();
			
			// Attach the unhandled exception event.
			AppDomain.CurrentDomain.UnhandledException +=
				new UnhandledExceptionEventHandler(OnUnhandledException);
		}

		/// <summary>
		/// Each probe has its own try so one failing lookup, or a key already present
		/// (Dictionary.Add throws), skips only that entry.
		/// </summary>
		public void GetSystemInfo(Dictionary<CrashInfo, string> results)
		{
			try
			{
				results.Add(CrashInfo.TimeZone, System.TimeZone.CurrentTimeZone.StandardName);
			}
			catch
			{
			}
			try
			{
				results.Add(CrashInfo.Region, ParenthesisIfDifferent(System.Globalization.CultureInfo.CurrentCulture.DisplayName, System.Globalization.CultureInfo.CurrentCulture.EnglishName));
			}
			catch
			{
			}
			try
			{
				results.Add(CrashInfo.Os, System.Environment.OSVersion.ToString());
			}
			catch
			{
			}
			try
			{
				results.Add(CrashInfo.Machine, System.Environment.MachineName);
			}
			catch
			{
			}
			try
			{
				results.Add(CrashInfo.Osx64, System.Environment.Is64BitOperatingSystem.ToString());
			}
			catch
			{
			}
			try
			{
				results.Add(CrashInfo.Appx64, System.Environment.Is64BitProcess.ToString());
			}
			catch
			{
			}
			try
			{
				results.Add(CrashInfo.Processors, System.Environment.ProcessorCount.ToString());
			}
			catch
			{
			}
			try
			{
				results.Add(CrashInfo.Version, System.Environment.Version.ToString());
			}
			catch
			{
			}
			try
			{
				results.Add(CrashInfo.UserName, System.Environment.UserName);
			}
			catch
			{
			}
			try
			{
				results.Add(CrashInfo.Domain, System.Environment.UserDomainName);
			}
			catch
			{
			}
			try
			{
				// TickCount is milliseconds since boot, so 90500 becomes 90.5 seconds.
				results.Add(CrashInfo.SystemRunTime, (System.Environment.TickCount / 1000.0).ToString());
			}
			catch
			{
			}
			try
			{
				// Timer starts in the constructor, so this counts seconds since the handler was
				// created, not since the process started.
				results.Add(CrashInfo.AppRunTime, Timer.Elapsed.TotalSeconds.ToString());
			}
			catch
			{
			}
			try
			{
				results.Add(CrashInfo.MemoryWorkingSet, System.Environment.WorkingSet.ToString());
			}
			catch
			{
			}
			try
			{
				results.Add(CrashInfo.MemoryUsed, System.GC.GetTotalMemory(false).ToString());
			}
			catch
			{
			}
			try
			{
				results.Add(CrashInfo.CommandLine, System.Environment.CommandLine);
			}
			catch
			{
			}
			try
			{
				results.Add(CrashInfo.CurrentDirectory, System.Environment.CurrentDirectory);
			}
			catch
			{
			}
			try
			{
				results.Add(CrashInfo.SystemDirectory, System.Environment.SystemDirectory);
			}
			catch
			{
			}
			if (CustomVersion != null)
			{
				try
				{
					results.Add(CrashInfo.CustomVersion, CustomVersion);
				}
				catch
				{
				}
			}
			if (CustomData != null)
			{
				try
				{
					results.Add(CrashInfo.CustomData, CustomData);
				}
				catch
				{
				}
			}
			try
			{
				// If the entry assembly or its version info cannot be read, all three App keys are
				// left out together.
				var appInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
				results.Add(CrashInfo.AppVersion, appInfo.FileVersion);
				results.Add(CrashInfo.AppName, appInfo.FileName);
				results.Add(CrashInfo.AppProduct, appInfo.ProductName);
			}
			catch
			{
			}
			try
			{
				var regKey = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
				var reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKey);
				var name = (string)reg.GetValue("ProcessorNameString");
				results.Add(CrashInfo.Processor, name);
			}
			catch
			{
			}
			try
			{
				var searcher = new ManagementClass("Win32_ComputerSystem");
				// A second instance would repeat the Manufacturer key and throw, so only the first
				// instance is recorded.
				foreach (var sys in searcher.GetInstances())
				{
					results.Add(CrashInfo.Manufacturer, sys["Manufacturer"].ToString());
					results.Add(CrashInfo.Model, sys["Model"].ToString());
				}
			}
			catch
			{
			}
		}

		static void AppendKeyValue(StringBuilder builder, string key, object value)
		{
			builder.AppendLine(key + ":");
			builder.AppendLine("  " + value);
		}
		
		public void Dispose()
		{
			// Detach the unhandled exception event.
			AppDomain.CurrentDomain.UnhandledException
				-= new UnhandledExceptionEventHandler(OnUnhandledException);
		}

		/// <summary>
		/// Reports a caught exception without ending the process, since IsTerminating is false. It
		/// is ignored if a report was already attempted.
		/// </summary>
		public void SubmitHandledCrashReport(Exception e) 
		{
			OnUnhandledException(this, new UnhandledExceptionEventArgs(e, false));
		}

		/// <summary>
		/// Only the first report per handler is attempted. Later unhandled or submitted exceptions
		/// return at once.
		/// </summary>
		bool AlreadyHit = false;

		void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			if (AlreadyHit)
			{
				return;
			}
			AlreadyHit = true;
			// The flag is set before this check, so a crash under a debugger also suppresses any
			// later report.
			if (System.Diagnostics.Debugger.IsAttached)
			{
				return;
			}

			var values = new Dictionary<CrashInfo, string>();

			// GetTempFileName creates an empty file; the dump is written to a separate path with
			// ".mdmp" appended.
			string dumpFile = Path.GetTempFileName() + ".mdmp";

			// The dump is written on the crashing thread before anything else. If it fails,
			// opening the file below throws and no Dump key is sent.
			try
			{
				using (FileStream fs = new FileStream(
					dumpFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Write))
				{
					MiniDump.Write(
						fs.SafeFileHandle,
						MiniDump.Option.Normal,
						MiniDump.ExceptionInfo.Present);
				}
			}
			catch
			{
			}

			// Collection and upload live in one delegate so it can run inline or on its own
			// thread.
			ThreadStart crashURLThread = delegate {
				try
				{
					var dumpBuilder = new MemoryStream();
					var compession = new GZipStream(dumpBuilder, CompressionMode.Compress);
					
					using (FileStream fs = File.Open(dumpFile, FileMode.Open, FileAccess.Read))
					{
						var buffer = new Byte[4096];
						while (true)
						{
							int bytesRead = fs.Read(buffer, 0, 4096);
							if (bytesRead == 0 || !fs.CanRead)
							{
								break;
							}
							compession.Write(buffer, 0, bytesRead);
						}
					}
					// Closing writes the gzip trailer; ToArray before this would give an
					// incomplete stream. MemoryStream.ToArray still works after close.
					compession.Close();

					string dumpBase64 = Convert.ToBase64String(dumpBuilder.ToArray());
					dumpBase64 = System.Net.WebUtility.HtmlEncode(dumpBase64);
					values.Add(CrashInfo.Dump, dumpBase64);
				}
				catch
				{
				}

				try
				{
					var screenshotBuilder = new MemoryStream();
					ScreenCapture.CaptureWindow(Process.GetCurrentProcess().MainWindowHandle)
						.Save(screenshotBuilder, System.Drawing.Imaging.ImageFormat.Jpeg);
					string base64 = Convert.ToBase64String(screenshotBuilder.ToArray());
					base64 = System.Net.WebUtility.HtmlEncode(base64);
					values.Add(CrashInfo.Screenshot, base64);
				}
				catch
				{
				}

				try
				{
					GetSystemInfo(values);
				}
				catch
				{
				}

				try
				{
					// ExceptionObject need not be an Exception. Then its ToString and the current
					// stack are sent instead.
					var except = e.ExceptionObject as Exception;
					if (except != null)
					{
						var msgBuilder = new StringBuilder();
						// Message holds the outer message plus the full ToString of every inner
						// exception.
						msgBuilder.AppendLine(except.Message);
						var inner = except.InnerException;
						while (inner != null)
						{
							msgBuilder.AppendLine(inner.ToString());
							inner = inner.InnerException;
						}

						values.Add(CrashInfo.Message, msgBuilder.ToString());
						values.Add(CrashInfo.ExceptionSource, except.Source);
						values.Add(CrashInfo.ExceptionSourceMethod, except.TargetSite.ToString());
						values.Add(CrashInfo.Stack, except.StackTrace);
					}
					else
					{
						values.Add(CrashInfo.Message, e.ExceptionObject.ToString());
						values.Add(CrashInfo.Stack, Environment.StackTrace);
					}

				}
				catch
				{
				}
				try
				{
					var builder = new StringBuilder();
					foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
					{
						builder.AppendLine(assembly.GetName().Name);
					}
					values.Add(CrashInfo.Assemblies, builder.ToString());
				}
				catch
				{
				}
				
				try
				{
				using (var client = new WebClient())  
				{  
					var reqparm = new NameValueCollection();  
					foreach (var kv in values)
					{
						// Each CrashInfo key is posted as a form field named after the enum
						// member.
						reqparm.Add(kv.Key.ToString(), kv.Value);
					}
					byte[] responsebytes = client.UploadValues(Url, reqparm);
				    string result = Encoding.Default.GetString(responsebytes);

				}
				}
				catch
				{
				}
			};

			// The runtime ends the process once a terminating handler returns, so the report runs
			// synchronously before the explicit exit.
			if (e.IsTerminating)
			{
				crashURLThread();
				Environment.Exit(-1);
				System.Diagnostics.Process.GetCurrentProcess().Kill();
			} 
			else 
			{
				var thread = new System.Threading.Thread(crashURLThread);
				// A foreground thread keeps the process alive until the upload finishes.
				thread.IsBackground = false;
				thread.Start();
			}
		}

		/// <summary>
		/// Example: "Deutsch (Deutschland)" and "German (Germany)" give "Deutsch (Deutschland)
		/// (German (Germany))"; equal names return primary alone.
		/// </summary>
		static string ParenthesisIfDifferent(string primary, string secondary)
		{
			if (primary != secondary)
			{
				return primary + " (" + secondary + ")";
			}
			return primary;
		}
	}
}
