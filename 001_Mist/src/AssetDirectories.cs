/*
 * Works out where assets are read from and where per-user data is written. Project assets come
 * from an Assets folder beside the executable or, failing that, from the user-level MIST_CONTENT
 * environment variable, and the core, license and template paths are derived from that choice.
 * User paths sit under a folder in the Personal special folder; most are created on first read and
 * then cached in private fields. Reading ProjectAssetsDirectory can set IsUsingDeveloperDirectory,
 * which IsDeveloper depends on.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Mist
{
	public static class AssetDirectories
	{
		public static string ServerName = "MyServer";
		public static readonly string UserCreationsName = "MyCreations";

		/// <summary>
		/// Before ProjectAssetsDirectory has been read, this is true only when a debugger is
		/// attached.
		/// </summary>
		public static bool IsDeveloper { get { return Debugger.IsAttached || IsUsingDeveloperDirectory; } }

		public static bool IsUsingDeveloperDirectory = false;
		public static string ProjectAssetsDirectory
		{
			get
			{
				var normalDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets");
				if (Directory.Exists(normalDirectory))
				{
					return normalDirectory;
				}
				// Set before the variable lookup, so the flag stays true even when the lookup
				// fails and the getter throws.
				IsUsingDeveloperDirectory = true;
				var contentDir = Environment.GetEnvironmentVariable("MIST_CONTENT", EnvironmentVariableTarget.User);
				if (contentDir == null)
				{
					var message = "Could not find the content directory! If you are a developer, make sure to checkout the PixelSandContent repository and run SetContentPathToHere.bat";
					DebugEx.DoNotify("Assets", message, NotifyMode.Critical);
					throw new Exception(message);
				}
				return contentDir;
			}
		}

		/// <summary>
		/// Each read repeats the existence check in ProjectAssetsDirectory; nothing here is cached.
		/// </summary>
		public static string CoreLibraryDirectory { get { return Path.Combine(ProjectAssetsDirectory, "Core"); } }
		public static string XnaLibraryDirectory { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content"); } }

		/// <summary>
		/// One level above the assets folder, e.g. base\Assets\..\Licenses.
		/// </summary>
		public static string LicensesDirectory { get { return Path.Combine(ProjectAssetsDirectory, "..", "Licenses"); } }
		public static string TemplatesDirectory { get { return Path.Combine(ProjectAssetsDirectory, "..", "Templates"); } }

		//USERDIRECTORY
		private static string InternalUserDirectory;
		public static string UserDirectory
		{
			get
			{
				if (InternalUserDirectory == null)
				{
					InternalUserDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "PixelSand");
					Directory.CreateDirectory(InternalUserDirectory);
				}
				return InternalUserDirectory;
			}
		}

		private static string InternalUserContentDirectory;
		public static string UserContentDirectory
		{
			get
			{
				if (InternalUserContentDirectory == null)
				{
					InternalUserContentDirectory = Path.Combine(UserDirectory, "Content");
					Directory.CreateDirectory(InternalUserContentDirectory);
					// Also creates the MyCreations subfolder inside the content folder.
					Directory.CreateDirectory(Path.Combine(InternalUserContentDirectory, UserCreationsName));
				}
				return InternalUserContentDirectory;
			}
		}

		public static string OptionsDirectory
		{
			get
			{
				// Unlike its neighbours, this path is neither cached nor created here, so the
				// folder may not exist yet.
				return Path.Combine(UserDirectory, "Options");
			}
		}


		private static string InternalUserEditorDirectory;
		public static string UserEditorDirectory
		{
			get
			{
				if (InternalUserEditorDirectory == null)
				{
					InternalUserEditorDirectory = Path.Combine(UserDirectory, "Editor");
					Directory.CreateDirectory(InternalUserEditorDirectory);
				}
				return InternalUserEditorDirectory;
			}
		}

		private static string InternalUserServerDirectory;
		public static string UserServerDirectory
		{
			get
			{
				if (InternalUserServerDirectory == null)
				{
					InternalUserServerDirectory = Path.Combine(UserDirectory, "Server");
					Directory.CreateDirectory(InternalUserServerDirectory);
				}
				return InternalUserServerDirectory;
			}
		}

		//Our current server
		private static string LastServerName;
		private static string InternalUserServerNamedDirectory;
		public static string UserServerNamedDirectory
		{
			get
			{
				// Cached per name rather than once: LastServerName starts null, so the first read
				// creates the folder, and changing ServerName to "Other" makes the next read
				// create Server\Other.
				if (ServerName != LastServerName)
				{
					InternalUserServerNamedDirectory = Path.Combine(UserServerDirectory, ServerName);
					Directory.CreateDirectory(InternalUserServerNamedDirectory);
					LastServerName = ServerName;
				}
				return InternalUserServerNamedDirectory;
			}
		}

		private static string InternalUserSavesDirectory;
		public static string UserSavesDirectory
		{
			get
			{
				if (InternalUserSavesDirectory == null)
				{
					InternalUserSavesDirectory = Path.Combine(UserDirectory, "Saves");
					Directory.CreateDirectory(InternalUserSavesDirectory);
				}
				return InternalUserSavesDirectory;
			}
		}
	}
}
