/*
 * Assets maps file extensions to resource kinds, turns content directories into named content
 * libraries, and keeps one name-to-identifier map of every recognised file in them. After all
 * components are initialised it loads every asset, then, under a debugger, rewrites a generated C#
 * file of typed handles. Loading goes through LoadResource, which locks each identifier and pushes
 * it on the stack in ResourceIdentifier.CurrentlyLoadingIdentifier so that nested loads can
 * resolve names relative to the library being loaded. With hot loading on, file watchers queue
 * closures from their own threads, and the engine update runs them and retries the ones that fail.
 * The streamed methods read library files but, outside editor mode, write into a temp folder kept
 * per process and per parent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Content;

namespace Mist
{
    public class Assets : EngineComponent
    {
        /// <summary>
        /// Keys include the leading dot, because AddResourceType prepends it and Path.GetExtension
        /// returns it that way. The dictionary uses the default comparer, so ".PNG" and ".png" are
        /// different keys.
        /// </summary>
        private Dictionary<String, ResourceKind> ExtensionHandlers = new Dictionary<string, ResourceKind>();
        /// <summary>
        /// Holds Resource itself plus every T passed to AddResourceType or AddResourceInterface.
        /// EnumerateResourceInterfaces maps these to their handle interface types.
        /// </summary>
        private List<Type> ResourceInterfaces = new List<Type>();
        /// <summary>
        /// Keyed by ContentLibrary.GetFullResourceName. LoadResource's fallbacks probe keys built
        /// as library name, backslash, file name.
        /// </summary>
        public Dictionary<String, ResourceIdentifier> AllAssets = new Dictionary<string, ResourceIdentifier>();
        /// <summary>
        /// Caches TypedName arrays per queried type. AttemptAddFile and AttemptRemoveFile clear the
        /// whole cache, so a cached array never outlives a change to AllAssets.
        /// </summary>
        private Dictionary<Type, String[]> ResourceNameCache = new Dictionary<Type, string[]>();
        /// <summary>
        /// A concurrent queue because FileSystemWatcher handlers enqueue on their own threads while
        /// OnEngineUpdate dequeues. A closure that returns false is moved to FailedWatchEvents to
        /// be retried.
        /// </summary>
        private ConcurrentQueue<WatchFn> WatchEvents = new ConcurrentQueue<WatchFn>();
        /// <summary>
        /// Each immediate subdirectory of these becomes its own library, named after the
        /// subdirectory.
        /// </summary>
        private List<String> ContentSearchDirectories = new List<string>();
        /// <summary>
        /// Each of these directories becomes a single library, named after the directory itself.
        /// </summary>
        private List<String> ContentLibraryDirectories = new List<string>();
        /// <summary>
        /// Keyed by library name. AddContentLibrary rejects a second library with a name already
        /// present.
        /// </summary>
        public Dictionary<string, ContentLibrary> ContentLibraries = new Dictionary<string, ContentLibrary>();

        // Assets
        private ContentLibrary EditorContentLibrary;
        /// <summary>
        /// Passed as the group count to DivideIntoGroups. RunAssetTask runs each group inline,
        /// though, so the groups load one after another.
        /// </summary>
        private const int MaxLoadThreads = 4;
        /// <summary>
        /// A failed watch event is retried once per update until its attempt count reaches this
        /// value, and is then dropped even if it still fails.
        /// </summary>
        private const int MaxAttempts = 20;
        /// <summary>
        /// With the default 10 tries, WaitForFileUnlock sleeps for at most about 10 × 20 = 200 ms,
        /// plus the time of each lock check.
        /// </summary>
        private const int FileIoWaitTimeMs = 20;
        public ContentManager Content { get; private set; }
        /// <summary>
        /// Starts at zero so that Destroy's Wait returns at once if loading never began.
        /// OnAllComponentsInitialized resets it to the number of load groups.
        /// </summary>
        private CountdownEvent AssetLoadEvent = new CountdownEvent(0);
        /// <summary>
        /// Only OnEngineUpdate touches this list, so it needs no locking.
        /// </summary>
        private List<FailedWatchEvent> FailedWatchEvents = new List<FailedWatchEvent>();
        /// <summary>
        /// Persisted through Serialize. Together with developer mode it decides, through
        /// ShouldHotLoad, whether watchers and the update hook are set up.
        /// </summary>
        private bool HotLoading;

        public static class Events
        {
            /// <summary>
            /// Sent at the end of AddContentLibrary, after the library's files are registered and
            /// its watcher (if any) is set up.
            /// </summary>
            public static readonly Event<SimpleEvent<ContentLibrary>> ContentLibraryAdded = new Event<SimpleEvent<ContentLibrary>>(false);
        }

        /// <summary>
        /// A struct, so a copy read out of the list must be written back after Attempts changes, as
        /// OnEngineUpdate does.
        /// </summary>
        private struct FailedWatchEvent
        {
            public WatchFn Event;
            public int Attempts;
        }

        /// <summary>
        /// Raised only when at least one freshly dequeued watch event succeeded in that update. A
        /// retried event that later succeeds does not raise it.
        /// </summary>
        public event ResourcesChangedFn OnResourcesChanged;
        private delegate void PostSaveFn(Stream stream);

        public bool ShouldHotLoad => HotLoading || AssetDirectories.IsDeveloper;

        /// <summary>
        /// Only registers directories and the XNA content root. Nothing is scanned until
        /// OnAllComponentsInitialized, which walks these lists, so every directory has to be added
        /// here first.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            {
                string projectAssetsDirectory = AssetDirectories.ProjectAssetsDirectory;
                // When the project assets directory is null it is simply not searched.
                if (projectAssetsDirectory != null)
                    ContentSearchDirectories.Add(projectAssetsDirectory);
            }
            ContentLibraryDirectories.Add(AssetDirectories.XnaLibraryDirectory);
            ContentLibraryDirectories.Add(AssetDirectories.OptionsDirectory);
            ContentSearchDirectories.Add(AssetDirectories.UserContentDirectory);
            Content = this.Engine.Owner.Content;
            // XNA's ContentManager resolves asset names relative to RootDirectory, so .xnb loads
            // go through the same library folder that is also scanned as a content library.
            Content.RootDirectory = AssetDirectories.XnaLibraryDirectory;
            // Checked once here, so the update hook exists only if hot loading is already on at
            // initialisation.
            if(ShouldHotLoad)
                this.ConnectTo<EngineUpdateEvent>(Engine, global::Mist.Engine.Events.Update, OnEngineUpdate);
        }

        public override void Destroy()
        {
            base.Destroy();
            // Waits until every load group has signalled the countdown.
            AssetLoadEvent.Wait(); // block thread if loading content is still left to be done
        }

        /// <summary>
        /// Runs only with a debugger attached and only if the target file already exists at a path
        /// relative to the executable. It emits a Loaded component that has one static IHandle
        /// field per resource and assigns each field through LoadResource by full library name.
        /// Libraries are sorted by name and resources by FullLibraryName, so the output is stable
        /// between runs. Returns false on any I/O failure.
        /// </summary>
        public bool AttemptGenerateLoadedCsFile()
        {
            if (!Debugger.IsAttached)
                return false;
            string generatedFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\..\..\Asset Manager\LoadedGenerated.cs");
            if (!File.Exists(generatedFile))
                return false;
            var assetLoaders = new List<ContentLibrary>(ContentLibraries.Values);
            assetLoaders.Sort((a, b) => a.Name.CompareTo(b.Name));
            StringBuilder members = new StringBuilder();
            StringBuilder code = new StringBuilder();
            foreach (ContentLibrary library in assetLoaders)
            {
                // We do not save files which are not project files
                string libraryDirectory = Path.GetFullPath(library.Directory.FullName); ;
                string projectDirectory = Path.GetFullPath(AssetDirectories.ProjectAssetsDirectory);
                string exeDirectory = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
                // The paths are upper-cased so that the prefix test below ignores case.
                libraryDirectory = libraryDirectory.ToUpperInvariant();
                projectDirectory = projectDirectory.ToUpperInvariant();
                exeDirectory = exeDirectory.ToUpperInvariant();
                // Only libraries located under the project assets directory or under the
                // executable's directory are emitted.
                if (!libraryDirectory.StartsWith(projectDirectory) && !libraryDirectory.StartsWith(exeDirectory))
                    continue;
                List<ResourceIdentifier> all = new List<ResourceIdentifier>(library.Resources);
                all.Sort((a, b) => a.FullLibraryName.CompareTo(b.FullLibraryName));
                foreach(ResourceIdentifier identifier in all)
                {
                    // For example, library "Core", kind friendly name "Sprite Sheet" and resource
                    // friendly name "Hero" give the field name "Core_SpriteSheet_Hero". Only
                    // spaces and slashes are removed, and only from the kind name.
                    string resourceTypeName = identifier.ResourceType.FriendlyName.Replace(" ", "").Replace("/", "");
                    string identifierName = identifier.Library.Name + "_" + resourceTypeName + "_" + identifier.FriendlyName;
                    string fullType = identifier.ActualType.GetFriendlyName();
                    string fullLibraryName = identifier.FullLibraryName;
                    members.AppendLine("        public static IHandle<" + fullType + "> " + identifierName + ";");
                    // The verbatim @"" literal keeps the backslashes in FullLibraryName as they
                    // are in the generated code.
                    code.AppendLine("            " + identifierName + " = assets.LoadResource<" + fullType + ">(@\"" + fullLibraryName + "\", null);");
                }
            }
            StringBuilder fileContent = new StringBuilder();
            fileContent.AppendLine("// *** GENERATED FILE *** //");
            fileContent.AppendLine("namespace Mist");
            fileContent.AppendLine("{");
            fileContent.AppendLine("    [Dependency(typeof(Assets))]");
            fileContent.AppendLine("    public class Loaded : EngineComponent");
            fileContent.AppendLine("    {");
            fileContent.Append(members.ToString());
            fileContent.AppendLine("        ");
            fileContent.AppendLine("        public override void OnAllComponentsInitialized()");
            fileContent.AppendLine("        {");
            fileContent.AppendLine("            base.OnAllComponentsInitialized();");
            fileContent.AppendLine("            var assets = this.Owner.Get<Assets>();");
            fileContent.AppendLine("            ");
            fileContent.Append(code.ToString());
            fileContent.AppendLine("        }");
            fileContent.AppendLine("    }");
            fileContent.AppendLine("}");
            string content = fileContent.ToString();
            try
            {
                // When the content is unchanged the file is not written, so its timestamp stays
                // the same.
                if(File.ReadAllText(generatedFile) == content)
                    return true;
                File.WriteAllText(generatedFile, content);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the cached array itself, so every caller shares one instance until the next add
        /// or remove clears the cache.
        /// </summary>
        public String[] EnumerateResourceNames(Type type)
        {
            String[] names;
            if (ResourceNameCache.TryGetValue(type, out names))
                return names;
            names = EnumerateResourcesOfType(type).Select(identifier => identifier.TypedName).ToArray();
            ResourceNameCache.Add(type, names);
            return names;
        }

        /// <summary>
        /// A resource matches when the requested type is assignable from its actual data type or
        /// from that type's handle interface, so callers can ask with either T or IHandle&lt;T&gt;.
        /// The method is lazy and walks AllAssets live, so adding or removing files during the
        /// enumeration makes the dictionary enumerator throw.
        /// </summary>
        public IEnumerable<ResourceIdentifier> EnumerateResourcesOfType(Type type)
        {
            foreach (ResourceIdentifier identifier in AllAssets.Values)
            {
                Type dataType = identifier.ResourceType.ActualType;
                Type handleType = dataType.GetInterfaceHandleType();
                if (type.IsAssignableFrom(handleType) || type.IsAssignableFrom(dataType))
                    yield return identifier;
            }
        }

        /// <summary>
        /// One entry per registered extension.
        /// </summary>
        public IEnumerable<ResourceKind> EnumeratePrimaryResourceTypes()
        {
            return ExtensionHandlers.Values;
        }

        public IEnumerable<Type> EnumerateActualResourceInterfaces()
        {
            return ResourceInterfaces;
        }

        /// <summary>
        /// Yields the handle interface type for each registered resource type, in the order the
        /// types were registered.
        /// </summary>
        public IEnumerable<Type> EnumerateResourceInterfaces()
        {
            foreach (Type type in ResourceInterfaces)
            {
                Type handleInterface = type.GetInterfaceHandleType();
                yield return handleInterface;
            }
        }

        /// <summary>
        /// Runs the action synchronously on the calling thread. Each group's Signal therefore
        /// happens before the Wait in OnAllComponentsInitialized is reached.
        /// </summary>
        private void RunAssetTask(System.Action action)
        {
            action();
        }

        public override void OnAllComponentsInitialized()
        {
            base.OnAllComponentsInitialized();
            // Registered first so that Resource handles can be written and read as strings before
            // any loader runs. Resource types themselves must be registered before this scan, or
            // their files are skipped by AttemptAddFile.
            this.AddResourceInterface<Resource>();

            // Add all directories as content libraries
            foreach (String directoryPath in ContentLibraryDirectories)
            {
                if (Directory.Exists(directoryPath))
                {
                    DirectoryInfo root = new DirectoryInfo(directoryPath);
                    AddContentLibrary(root, root.Name);
                }
            }

            foreach (String directoryPath in ContentSearchDirectories)
            {
                if (Directory.Exists(directoryPath))
                {
                    DirectoryInfo rootInfo = new DirectoryInfo(directoryPath);
                    foreach (DirectoryInfo directory in rootInfo.EnumerateDirectories())
                    {
                        AddContentLibrary(directory, directory.Name);
                    }
                }
            }

            // The countdown is reset to however many groups come back, so the single Signal at the
            // end of each group brings it to zero exactly.
            List<List<ResourceIdentifier>> workGroups = ContainerEx.DivideIntoGroups(AllAssets.Values, AllAssets.Count, MaxLoadThreads);
            
            AssetLoadEvent.Reset(workGroups.Count);
            foreach (List<ResourceIdentifier> group in workGroups)
            {
                Engine engine = this.Engine;
                RunAssetTask(() =>
                {
                    foreach (ResourceIdentifier identifier in group)
                    {
                        // This one file is skipped by name and is never loaded at startup.
                        if (identifier.File.Name == "DebugDraw.xnb")
                            continue;
                        // Stops this group early once the engine stops running. The Signal after
                        // the loop is still reached.
                        if (!engine.IsRunning)
                            break;
                        // In this mode load exceptions are not caught and propagate out of this
                        // method.
                        if (BadState.ShouldCrash)
                            identifier.Load<Resource>(null);
                        else
                        {
                            try
                            {
                                identifier.Load<Resource>(null);
                            }
                            catch(Exception e)
                            {
                                // A failing asset is reported and loading continues with the next
                                // identifier.
                                BadState.TriggerBadState(e, identifier.FullLibraryName, identifier.ActualType.Name);
                            }
                        }
                    }
                    AssetLoadEvent.Signal();
                });
            }
            AssetLoadEvent.Wait(); // block thread if loading content is still left to be done
            // Runs only after every group has finished, so the generated file lists every
            // registered resource.
            AttemptGenerateLoadedCsFile();
        }

        /// <summary>
        /// Matches on the directory's short Name only, not its full path. When several libraries
        /// match, the last one found wins, and when none match the call does nothing.
        /// </summary>
        public void RemoveContentLibrary(DirectoryInfo directory)
        {
            // This is O(n) but porbably not used that much, it also requires another function call
            ContentLibrary found = null;
            foreach (ContentLibrary library in ContentLibraries.Values)
            {
                if (library.Directory.Name == directory.Name)
                {
                    found = library;
                }
            }
            RemoveContentLibrary(found);
        }

        /// <summary>
        /// The watcher is disposed first so that no new events are queued for this library. The
        /// resources are copied with ToList because AttemptRemoveFile removes entries from
        /// library.Resources during the loop.
        /// </summary>
        public void RemoveContentLibrary(ContentLibrary library)
        {
            if (library == null)
                return;
            library.Watcher?.Dispose();
            library.Watcher = null;
            foreach (ResourceIdentifier resource in library.Resources.ToList())
            {
                AttemptRemoveFile(library, resource.File);
            }
            ContentLibraries.Remove(library.Name);
        }

        /// <summary>
        /// Registers only the top-level files of the directory, but the watcher it sets up also
        /// covers subdirectories. A library named AssetDirectories.UserCreationsName becomes the
        /// target that CloneResource copies into.
        /// </summary>
        public void AddContentLibrary(DirectoryInfo directory, string name)
        {
            if (directory.Name.StartsWith("-")) // A folder name may not start with a '-'
                return; // Skip
            if(ContentLibraries.ContainsKey(name))
            {
                DebugEx.DoNotify("Assets", "A duplicate content library by the name of '" + name + "' was found in '" + directory.FullName + "'", NotifyMode.ShowToUsers);
                return;
            }
            ContentLibrary library = new ContentLibrary() { Name = name, Directory = directory };
            ContentLibraries.Add(name, library);
            foreach (FileInfo file in directory.EnumerateFiles()) // This does not include sub directories
            {
                // Files whose extension has no registered kind are skipped, so resource types must
                // be registered before any library is added.
                AttemptAddFile(library, file);
            }

            if(ShouldHotLoad)
                SetupWatcher(library);
            if (name == AssetDirectories.UserCreationsName)
                EditorContentLibrary = library;
            this.SendSimpleEvent(this, Events.ContentLibraryAdded, library);
        }

        /// <summary>
        /// FileSystemWatcher raises these events on its own threads. Each handler only waits for
        /// the file and queues a closure; the actual work happens later in OnEngineUpdate on the
        /// update thread.
        /// </summary>
        private void SetupWatcher(ContentLibrary library)
        {
            var watcher = new FileSystemWatcher(library.Directory.FullName);
            watcher.EnableRaisingEvents = true;
            watcher.IncludeSubdirectories = true;
            watcher.Created += (object sender, FileSystemEventArgs e) => OnFileCreated(library, e);
            watcher.Deleted += (object sender, FileSystemEventArgs e) => OnFileDeleted(library, e);
            watcher.Changed += (object sender, FileSystemEventArgs e) => OnFileChanged(library, e);
            watcher.Renamed += (object sender, RenamedEventArgs e) => OnFileRenamed(library, e);
            library.Watcher = watcher;
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            serializer.Member(nameof(HotLoading), ref HotLoading, true);
        }

        /// <summary>
        /// Example: an event that fails when dequeued is added with Attempts 0, then retried in the
        /// same update with Attempts 1. It is retried once per update after that and dropped after
        /// its 20th retry, so the closure runs at most 21 times.
        /// </summary>
        void OnEngineUpdate(EngineUpdateEvent e)
        {
            bool changedResources = false;
            while (WatchEvents.TryDequeue(out var watchEvent))
            {
                if (!watchEvent())
                    FailedWatchEvents.Add(new FailedWatchEvent() { Event = watchEvent });
                else
                    changedResources = true;
            }
            int i = 0;
            while (i < FailedWatchEvents.Count)
            {
                FailedWatchEvent failedEvent = FailedWatchEvents[i];
                failedEvent.Attempts++;
                // i advances only when the entry stays in the list, so an entry that SwapErase
                // leaves at index i is still visited in this pass.
                if(failedEvent.Event() || failedEvent.Attempts == MaxAttempts)
                {
                    FailedWatchEvents.SwapErase(i); // remove it because its either out of tries, or its been processed
                }
                else
                {
                    FailedWatchEvents[i] = failedEvent;
                    ++i;
                }
            }
            if(changedResources)
                OnResourcesChanged?.Invoke();
        }

        /// <summary>
        /// Extensions include the dot, for example ".xnb", to match the keys in ExtensionHandlers.
        /// </summary>
        private bool GetResourceTypeFromFileName(String fileName, out ResourceKind info)
        {
            return ExtensionHandlers.TryGetValue(Path.GetExtension(fileName), out info);
        }

        /// <summary>
        /// A loaded resource is reloaded by passing its current handle to the kind's Load, so the
        /// loader can refill the same object. Returns false only on an IOException, which makes the
        /// watch event retry. The kind's Reload callback runs even when nothing was loaded, and
        /// then receives null. Exceptions other than IOException propagate.
        /// </summary>
        private bool ReloadResource(ResourceIdentifier identifier)
        {
            IHandle<Resource> previousResource = identifier.LoadedValue;
            if (identifier.LoadedValue != null)
            {
                try
                {
                    IHandle<Resource> loadedResource = identifier.ResourceType.Load(identifier, this, identifier.LoadedValue);
                    identifier.LoadedValue = loadedResource;
                }
                catch(IOException e)
                {
                    // One of the more common reasons this is called is because the file is in use by another resource (opened in an external IDE)
                    DebugEx.DoNotify("Assets", "Unable to reload asset '" + identifier.FullLibraryName + "' (" + e.Message + ")", NotifyMode.ShowToUsers);
                    return false;
                }
            }
            identifier.ResourceType.Reload?.Invoke(previousResource);
            return true;
        }

        /// <summary>
        /// Tries to open the file for exclusive read/write access. Any IOException counts as
        /// locked, including FileNotFoundException for a missing file. Other exceptions, such as
        /// UnauthorizedAccessException, are not caught.
        /// </summary>
        public bool IsFileLocked(string filePath)
        {
            FileStream stream = null;
            try
            {
                stream = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            return false;
        }

        /// <summary>
        /// Blocks the calling thread, which is the watcher's thread when called from the handlers
        /// below, for at most tries × msPerWait milliseconds.
        /// </summary>
        public bool WaitForFileUnlock(String filePath, int tries = 10, int msPerWait = FileIoWaitTimeMs)
        {
            while(IsFileLocked(filePath) && tries > 0)
            {
                --tries;
                Task.Delay(TimeSpan.FromMilliseconds(msPerWait)).Wait();
            }
            return tries >= 0;
        }

        public void OnFileChanged(ContentLibrary library, FileSystemEventArgs e)
        {
            WaitForFileUnlock(e.FullPath); // Wait around a bit for the file to become unlocked (probably a cheap way to fix this, but its fine enough)
            // The name is resolved when the closure runs on the update thread, not when the event
            // fires, so AllAssets is only read there.
            WatchEvents.Enqueue(() =>
            {
                ResourceIdentifier resource;
                String fileName = library.GetFullResourceName(new FileInfo(e.FullPath));
                if (!AllAssets.TryGetValue(fileName, out resource))
                {
                    // If we can't find a resource, not a problem, just ignore it
                    // A resource may be filtered out, like a .cs or an unsupported extension
                    return true; // allow this event to leave the queue because we don't need to look at it anymore
                }
                else
                {
                    // A false result puts the event on the retry list, for example when the file
                    // is still locked.
                    return ReloadResource(resource);
                }
            });
        }

        public void OnFileDeleted(ContentLibrary library, FileSystemEventArgs e)
        {
            // No unlock wait, since the file is already gone. Removing an unknown file is
            // harmless, so the event always reports success.
            WatchEvents.Enqueue(() =>
            {
                FileInfo file = new FileInfo(e.FullPath);
                AttemptRemoveFile(library, file);
                return true;
            });
        }

        public void OnFileCreated(ContentLibrary library, FileSystemEventArgs e)
        {
            WaitForFileUnlock(e.FullPath);
            WatchEvents.Enqueue(() =>
            {
                FileInfo file = new FileInfo(e.FullPath);
                // AttemptAddFile returns the existing identifier for a known name, so repeated
                // Created events do not register the file twice.
                AttemptAddFile(library, file);
                return true;
            });
        }

        public void OnFileRenamed(ContentLibrary library, RenamedEventArgs e)
        {
            WaitForFileUnlock(e.FullPath);
            // Handled as a remove of the old name followed by an add of the new one. A rename to
            // an unregistered extension therefore only removes the resource.
            WatchEvents.Enqueue(() =>
            {
                AttemptRemoveFile(library, new FileInfo(e.OldFullPath));
                AttemptAddFile(library, new FileInfo(e.FullPath));
                return true;
            });
        }

        /// <summary>
        /// The folder name combines the process start ticks, the engine's hash code and the
        /// parent's hash code. Each run and each parent gets its own folder, but two parents with
        /// equal GetHashCode share one. The folder is created on first use.
        /// </summary>
        private string CreateOrGetStreamedParentTempDirectory(object parent)
        {
            long startTime = Process.GetCurrentProcess().StartTime.Ticks;
            int engineId = this.Engine.GetHashCode();
            int parentId = parent.GetHashCode();
            string parentTempDirectory = Path.Combine(Path.GetTempPath(), "PixelSand", startTime + "_" + engineId + "_" + parentId);
            if (!Directory.Exists(parentTempDirectory))
                Directory.CreateDirectory(parentTempDirectory);
            return parentTempDirectory;
        }

        /// <summary>
        /// FileMode.CreateNew throws if the file already exists, and that, like any other failure,
        /// returns null. Outside editor mode the write goes to the parent's temp folder, because
        /// RawOpenStreamed routes all writes there.
        /// </summary>
        public T CreateStreamed<T>(ContentLibrary library, String fileName, object parent, object context, ActivityMode runMode) where T : class // default value is result of this function
        {
            try
            {
                using (var fileStream = RawOpenStreamed(library, fileName, parent, FileMode.CreateNew, FileAccess.Write, FileShare.None, runMode))
                {
                    T defaultValue = SerialStream.CreateDefaultInstance<T>(context);
                    SerialStream.Serialize(defaultValue, fileStream, SerialFlags.None, context);
                    // Success is set only after serialisation has returned without throwing.
                    fileStream.Success = true;
                    return defaultValue;
                }
            }
            catch
            {
                return null;
            }
        }

        public StreamedAsset<T> LoadStreamed<T>(ContentLibrary library, String fileName, T defaultValue, object parent, object context, ActivityMode runMode) where T : class
        {
            try
            {
                // Reads the parent's temp copy if one exists, otherwise the library file. With
                // FileMode.Open a missing file gives a null stream rather than an exception.
                using (var fileStream = RawOpenStreamed(library, fileName, parent, FileMode.Open, FileAccess.Read, FileShare.Read, runMode))
                {
                    if (fileStream == null)
                        return new StreamedAsset<T>() { Result = StreamedResult.FileDoesNotExist };
                    T read = SerialStream.Deserialize(new StreamReader(fileStream), defaultValue, context);
                    fileStream.Success = true;
                    // A null result from deserialization is reported as FailedSerailization, while
                    // the stream is still marked as successful.
                    return new StreamedAsset<T>() { Value = read, Result = read != null ? StreamedResult.Success : StreamedResult.FailedSerailization };
                }
            }
            catch (FileNotFoundException)
            {
                return new StreamedAsset<T>() { Result = StreamedResult.FileDoesNotExist };
            }
            catch
            {
                return new StreamedAsset<T>() { Result = StreamedResult.FailedFileIO };
            }
        }

        /// <summary>
        /// Both names are opened only to resolve their real paths. A missing old file gives a null
        /// stream, whose FilePath access throws and returns false. The new name is opened with
        /// FileMode.Create, which creates it, so it is deleted again before the move or copy.
        /// Outside editor mode the new path is always in the temp folder.
        /// </summary>
        public bool RenameStreamed(ContentLibrary library, string oldFileName, string newFileName, object parent, ActivityMode runMode)
        {
            String oldFilePath = null, newFilePath = null;
            try
            {
                using (var oldFileStream = RawOpenStreamed(library, oldFileName, parent, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, runMode))
                {
                    oldFilePath = oldFileStream.FilePath;
                }
                using (var newFileStream = RawOpenStreamed(library, newFileName, parent, FileMode.Create, FileAccess.Write, FileShare.ReadWrite, runMode))
                {
                    newFilePath = newFileStream.FilePath;
                }
            }
            catch
            {
                // This could be a file which doesn't exist, or the file is being used or any number of reasons, all of which we cannot rename
                return false;
            }
            // now do this silently
            try
            {
                File.Delete(newFilePath);
            }
            catch
            {
                // It may not exist
            }
            Thread.Sleep(0); // Required, doing yield I think or something, the above/below calls don't seem to work without this...
            try
            {
                // The test asks whether the old file was read from the library rather than from a
                // temp copy.
                if (runMode != ActivityMode.Editor && !File.Exists(Path.Combine(CreateOrGetStreamedParentTempDirectory(parent), oldFileName)))
                    File.Copy(oldFilePath, newFilePath); // a library file is copied so game runs never change library files
                else
                    File.Move(oldFilePath, newFilePath);
                // Otherwise the old file is moved rather than copied, so after this the old name no
                // longer exists at that location.
                Thread.Sleep(0);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// All failures are swallowed, so callers get no sign of a failed save. Outside editor mode
        /// the value lands in the parent's temp folder.
        /// </summary>
        public void SaveStreamed<T>(ContentLibrary library, String fileName, T value, object parent, object context, ActivityMode runMode) // default value is result of this function
        {
            try
            {
                using (var fileStream = RawOpenStreamed(library, fileName, parent, FileMode.Create, FileAccess.Write, FileShare.None, runMode))
                {
                    SerialStream.Serialize(value, fileStream, SerialFlags.None, context);
                    fileStream.Success = true;
                }
            }
            catch
            {
            }
        }

        public void DeleteStreamed(ContentLibrary library, String fileName, object parent, ActivityMode runMode)
        {
            try
            {
                string fileToStreamFrom;
                // Opened with FileMode.Create only to resolve the path, which creates the file if
                // it is missing, before deleting it. Outside editor mode this resolves to the temp
                // copy, so only that copy is deleted and a later LoadStreamed falls back to the
                // library file.
                using (SafeFileStream safeStream = RawOpenStreamed(library, fileName, parent, FileMode.Create, FileAccess.Write, FileShare.None, runMode))
                {
                    fileToStreamFrom = safeStream.FilePath;
                }
                File.Delete(fileToStreamFrom);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns full paths. Union removes only identical strings, so a name present both in the
        /// temp folder and in the library is listed twice, once for each directory. Because this is
        /// an iterator, the temp folder is created only when enumeration starts.
        /// </summary>
        public IEnumerable<string> EnumerateStreamedResources(ContentLibrary library, String searchPattern, object parent)
        {
            string parentTempDirectory = CreateOrGetStreamedParentTempDirectory(parent);
            string persistentDirectory = library.Directory.FullName;
            var temporaryEnumerable = Directory.EnumerateFiles(parentTempDirectory, searchPattern);
            var persistentEnumerable = Directory.EnumerateFiles(persistentDirectory, searchPattern);
            var union = temporaryEnumerable.Union(persistentEnumerable);
            foreach (String file in union)
                yield return file;
        }

        /// <summary>
        /// Only registers the file and does not load it. Returns the existing identifier for a
        /// known name, null for an unregistered extension, and otherwise a new identifier added to
        /// both AllAssets and the library.
        /// </summary>
        private ResourceIdentifier AttemptAddFile(ContentLibrary library, FileInfo file)
        {
            String resourceFullName = library.GetFullResourceName(file);
            ResourceIdentifier oldIdentifier;
            if (AllAssets.TryGetValue(resourceFullName, out oldIdentifier))
                return oldIdentifier;
            ResourceKind handler;
            if (GetResourceTypeFromFileName(file.Name, out handler))
            {
                ResourceIdentifier identifier;
                identifier = new ResourceIdentifier();
                identifier.Manager = this;
                identifier.File = file;
                identifier.ResourceType = handler;
                identifier.FullLibraryName = library.GetFullResourceName(file);
                identifier.Library = library;
                AllAssets.Add(identifier.FullLibraryName, identifier);
                ResourceNameCache.Clear();
                library.Resources.Add(identifier);
                return identifier;
            }
            return null;
        }

        /// <summary>
        /// Unregisters the identifier from AllAssets and from the library but leaves its loaded
        /// value untouched.
        /// </summary>
        internal bool AttemptRemoveFile(ContentLibrary library, FileInfo file)
        {
            String resourceFullName = library.GetFullResourceName(file);
            if (AllAssets.ContainsKey(resourceFullName))
            {
                ResourceIdentifier identifier = AllAssets[resourceFullName];
                AllAssets.Remove(resourceFullName);
                ResourceNameCache.Clear();
                library.Resources.Remove(identifier);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lets the serializer write any IHandle&lt;T&gt; or StandardHandle&lt;T&gt; as its
        /// resource's FullLibraryName and read it back through LoadResource. The scoped name lookup
        /// there applies to every such field. A blank string gives the supplied default. Writing
        /// requires a non-null handle whose Value has an Identifier.
        /// </summary>
        public void AddResourceInterface<T>()
        {
            var interfacePrimitive = new Primitive<object>()
            {
                ConvertToString = (object value) =>
                {
                    return ((IHandle<Resource>)value).Value.Identifier.FullLibraryName;
                },
                ConvertFromString = (string value, object defaultValue, object context) =>
                {
                    if(string.IsNullOrWhiteSpace(value))
                    {
                        return defaultValue;
                    }
                    return (IHandle<T>)LoadResource<Resource>(value, (IHandle<Resource>)defaultValue);
                }
            };
            Factory.AddPrimitiveTypeInterface(interfacePrimitive, typeof(IHandle<T>));
            Factory.AddPrimitiveTypeInterface(interfacePrimitive, typeof(StandardHandle<T>));
            ResourceInterfaces.Add(typeof(T));
        }

        /// <summary>
        /// The extension is given without its dot. Registering the same extension twice throws,
        /// because Dictionary.Add rejects duplicate keys.
        /// </summary>
        public void AddResourceType<T>(String extension, String friendlyName, ResourceLoadFn load, ReloadFn reload, bool isClonable)
        {
            ResourceKind handler = new ResourceKind();
            handler.Load = load;
            handler.Reload = reload;
            handler.IsClonable = isClonable;

            handler.ActualType = typeof(T);
            handler.FriendlyName = friendlyName;
            ExtensionHandlers.Add("." + extension, handler);
            AddResourceInterface<T>();
        }

        public void AddDirectDataType<ResourceType>(String extension, String friendlyName, ReloadFn reload = null) where ResourceType : DirectDataResource
        {
            // The file holds the object followed by its MetaData, the same two consecutive blocks
            // that SaveSerialized writes, so both are read from one reader.
            ResourceLoadFn loading = (ResourceIdentifier identifier, Assets assets, IHandle<Resource> previous) =>
            {
                using (var stream = assets.RawOpen(identifier, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        // JSON doesn't allow this kind of pattern where there is more than one JSON construct in the file
                        if (previous != null)
                        {
                            CustomCreateFn lastCreator = Factory.Creator;
                            Factory.Creator = (previousType) =>
                            {
                                Factory.Creator = lastCreator;
                                return previous.Value;
                            };
                        }
                        ResourceType result = SerialStream.Deserialize<ResourceType>(reader);
                        result.Meta = SerialStream.Deserialize<MetaData>(reader, null, new MetaDataSerializationContext() { Resource = result, Identifier = identifier });
                        stream.Success = true;
                        return result.Handle;
                    }
                }
            };
            AddResourceType<ResourceType>(extension, friendlyName, loading, reload, true);
        }

        public void AddCloneableDataType<CreatedType>(String extension, String friendlyName, ReloadFn reload = null) where CreatedType : class, ISerialized, IFromDataResource<CreatedType>
        {
            // On reload the previous CloneableResource is reused, and it is linked to the
            // identifier before parsing, so existing handles keep pointing at the same object.
            ResourceLoadFn loading = (ResourceIdentifier identifier, Assets assets, IHandle<Resource> previous) =>
            {
                using (var stream = assets.RawOpen(identifier, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        CloneableResource<CreatedType> result = null;
                        if (previous == null)
                            result = new CloneableResource<CreatedType>(reload != null); // we do not know if this resource could be changed at this point
                        else
                            result = (CloneableResource<CreatedType>)previous.Value;
                        SetupLoadedResource(identifier, result.Handle);

                        // The legacy load code assumed you can pass it a default value which it grabs and sticks a json into, overriding whatever your initial value was
                        // But this behavior prevents us from actually having value reloaded weirdly enough, because there is no reference to it, so it just creates a new one...
                        SerialNode dataTree = SerialStream.ToTreeOrNull(reader); // if the file cannot be loaded... for some reason (file io locked), we can skip this because its a noop
                        // With no tree and no earlier tree, as on a first load, LoadedValue is set
                        // back to previous (null on a first load) and the exception lets
                        // LoadResource report it and return its default. With an earlier tree, the
                        // old data is kept and the previous handle returned.
                        if(dataTree == null)
                        {
                            if (result.DataTree == null) // previous data tree
                            {
                                identifier.LoadedValue = previous;
                                throw new Exception("Unable to load resource: " + identifier.FullLibraryName);
                            }
                            return previous;
                        }
                        result.DataTree = dataTree;
                        result.Identifier = identifier;
                        result.Meta = SerialStream.Deserialize<MetaData>(reader, null, new MetaDataSerializationContext() { Resource = result, Identifier = identifier });
                        stream.Success = true; // Only if we actually finish and everything... (could stream, data tree read then close stream, then deserialize rest?)
                        return result.Handle;
                    }
                }
            };
            AddResourceType<CloneableResource<CreatedType>>(extension, friendlyName, loading, reload, true);
        }

        /// <summary>
        /// Copies into the editor library as "&lt;name&gt; Copy&lt;ext&gt;", for example
        /// "Hero.json" becomes "Hero Copy.json". The identifier is registered before the copy and
        /// unregistered again if the copy fails. An unregistered extension or an existing target
        /// file returns null.
        /// </summary>
        public ResourceIdentifier CloneResource(ResourceIdentifier identifier)
        {
            if(EditorContentLibrary == null)
            {
                DebugEx.DoNotify("Assets", "Unable to clone the resource because we have no active editor content library", NotifyMode.ShowToUsers);
                return null;
            }
            String originalFileName = identifier.File.Name;
            String fileNameWithoutExt = Path.GetFileNameWithoutExtension(originalFileName) + " Copy";
            String fileExt = Path.GetExtension(originalFileName);
            String newFileName = fileNameWithoutExt + fileExt;
            FileInfo newFile = new FileInfo(Path.Combine(EditorContentLibrary.Directory.FullName, newFileName));
            if (newFile.Exists)
            {
                DebugEx.DoNotify("Assets", "A file already exists by the same name '" + newFile.Name + "'", NotifyMode.ShowToUsers);
                return null;
            }
            ResourceIdentifier newResource = AttemptAddFile(EditorContentLibrary, newFile);
            if(newResource == null)
            {
                DebugEx.DoNotify("Assets", "Unable to add the file '" + newFile.Name + "'", NotifyMode.ShowToUsers);
                return null;
            }
            try
            {
                File.Copy(identifier.File.FullName, newResource.File.FullName);
            }
            catch(Exception e)
            {
                DebugEx.DoNotify("Assets", "Unable to clone the file '" + newFile.Name + "' (" + e.Message + ")", NotifyMode.ShowToUsers);
                AttemptRemoveFile(EditorContentLibrary, newFile);
                return null;
            }
            return newResource;
        }

        /// <summary>
        /// Without a parent this writes the resource's library file directly; with a parent it
        /// streams in game mode into the parent's temp folder. Only IOException is caught, so other
        /// failures propagate.
        /// </summary>
        private bool SaveSerialized<T>(T value, MetaData meta, ResourceIdentifier identifier, object parent = null) where T : class, ISerialized
        {
            try
            {
                SafeFileStream stream = parent == null ? RawOpen(identifier, FileMode.Create, FileAccess.Write, FileShare.None) : RawOpenStreamed(identifier.Library, identifier.File.Name, parent, FileMode.Create, FileAccess.Write, FileShare.None, ActivityMode.Game);
                using (stream)
                {
                    SerialStream.Serialize(value, stream);
                    if(meta != null)
                        SerialStream.Serialize(meta, stream);
                    stream.Success = true;
                }
            }
            catch (IOException e)
            {
                DebugEx.DoNotify("Assets", "Unable to save to the file '" + identifier.FullLibraryName + "' (" + e.Message + ")", NotifyMode.ShowToUsers);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves through the value's archetype, refusing an invalid archetype or read-only
        /// metadata. After a successful save the archetype's identifier is reloaded so that the
        /// loaded resource picks up the new data.
        /// </summary>
        public bool SaveDataType<DataType>(DataType value, object parent = null) where DataType : class, ISerialized, IFromDataResource<DataType>
        {
            if (!value.Archetype.IsValid())
            {
                DebugEx.DoNotify("Assets", "Unable to save the data type because it is not archetyped '" + value.ToString() + "'", NotifyMode.ShowToUsers);
                return false;
            }
            CloneableResource<DataType> archetype = value.Archetype.Value;
            MetaData meta = archetype.Meta;
            if (meta.ReadOnly)
            {
                DebugEx.DoNotify("Assets", "Unable to save to read only resource '" + value.Archetype.Value.ContentName + "'", NotifyMode.ShowToUsers);
                return false;
            }
            bool didSave = SaveSerialized(value, meta, archetype.Identifier, parent);
            if (didSave)
                ReloadResource(archetype.Identifier);
            return didSave;
        }

        /// <summary>
        /// LoadResource returns its null default on any failure, which this turns into an
        /// exception.
        /// </summary>
        public IHandle<ResourceType> LoadRequiredResource<ResourceType>(string identifier) where ResourceType : Resource
        {
            IHandle<ResourceType> resource = LoadResource<ResourceType>(identifier, null);
            if(resource == null)
                throw new Exception("Unable to load required resource '" + identifier + "'");
            return resource;
        }

        // @ Resource Identifiers are 'scoped' so that I can load "character" from inside character and it will load Character\\Character because that is how it was saved
        internal IHandle<ResourceType> LoadResource<ResourceType>(string serializedAssetName, IHandle<ResourceType> defaultValue = null) where ResourceType : Resource
        {
            ResourceIdentifier resource = null;

            // Full path name
            if (!AllAssets.TryGetValue(serializedAssetName, out resource))
            {
                // Not found, assume its a root library name
                if (!serializedAssetName.Contains("\\"))
                {
                    foreach (ContentLibrary library in ContentLibraries.Values)
                    {
                        String testPath = library.Name + "\\" + serializedAssetName;
                        if (AllAssets.TryGetValue(testPath, out resource))
                            break;
                    }
                }
                // Assume contextual library name, uses the stack to see which resource its being loaded from
                else
                {
                    // The top of this stack is the resource whose loader is currently running,
                    // pushed by LoadResource(ResourceIdentifier, …).
                    Stack<ResourceIdentifier> localResources = ResourceIdentifier.CurrentlyLoadingIdentifier.Value;
                    if (localResources != null && localResources.Count > 0)
                    {
                        ResourceIdentifier currentParent = localResources.Peek();
                        String parentName = Path.GetFileName(serializedAssetName);
                        String testParentPath = currentParent.Library.Name + "\\" + parentName;
                        AllAssets.TryGetValue(testParentPath, out resource);
                    }
                }
                if (resource == null)
                {
                    foreach (ContentLibrary library in ContentLibraries.Values)
                    {
                        String testPath = library.Name + "\\" + Path.GetFileName(serializedAssetName);
                        if (AllAssets.TryGetValue(testPath, out resource))
                            break;
                    }
                }
                if (resource == null)
                {
                    DebugEx.DoNotify("Assets", "Could not load the resource '" + serializedAssetName + "'", NotifyMode.ShowToUsers);
                    return defaultValue;
                }
            }
            return LoadResource(resource, defaultValue);
        }

        /// <summary>
        /// Links the resource back to its identifier and caches the handle, so later LoadResource
        /// calls return it without loading again.
        /// </summary>
        private void SetupLoadedResource(ResourceIdentifier identifier, IHandle<Resource> loadedResource)
        {
            loadedResource.Value.Identifier = identifier;
            identifier.LoadedValue = loadedResource;
        }

        /// <summary>
        /// Loads once per identifier. Each pass waits up to 10 ms for the identifier's monitor, and
        /// returns the cached handle as soon as some thread has stored one. The identifier is
        /// pushed on the loading stack around Load so that nested loads resolve scoped names
        /// against it, and it is popped on both the success and the failure path. On failure the
        /// default is returned and the lock is still released.
        /// </summary>
        public IHandle<ResourceType> LoadResource<ResourceType>(ResourceIdentifier identifier, IHandle<ResourceType> defaultValue) where ResourceType : Resource
        {
            bool lockTaken = false;
            try
            {
                // Try to load this resource in a blocking manner
                do
                {
                    // The monitor is re-entrant, so a nested load of the same identifier on the
                    // same thread acquires it again instead of waiting.
                    Monitor.TryEnter(identifier, 10, ref lockTaken); // Wait for the resource to become available (if we can't have it immediately)
                    if (identifier.LoadedValue != null) // if we have it, we can early out
                        return (IHandle<ResourceType>)identifier.LoadedValue;
                }
                while (!lockTaken);

                Stack<ResourceIdentifier> currentlyLoadingIdentifiers = ResourceIdentifier.CurrentlyLoadingIdentifier.Value;
                if (currentlyLoadingIdentifiers == null)
                {
                    currentlyLoadingIdentifiers = new Stack<ResourceIdentifier>();
                    ResourceIdentifier.CurrentlyLoadingIdentifier.Value = currentlyLoadingIdentifiers;
                }
                try
                {
                    // Load an actual resource
                    currentlyLoadingIdentifiers.Push(identifier);
                    IHandle<Resource> loadedResource = identifier.ResourceType.Load(identifier, this, null);
                    SetupLoadedResource(identifier, loadedResource);
                    currentlyLoadingIdentifiers.Pop();
                    return (IHandle<ResourceType>)loadedResource;
                }
                catch (Exception e)
                {
                    DebugEx.DoNotify("Assets", "Unable to load the resource '" + identifier.FullLibraryName + "' (" + e.Message + ")", NotifyMode.ShowToUsers);
                    currentlyLoadingIdentifiers.Pop();
                    return defaultValue;
                }
            }
            finally
            {
                // Release the lock
                if (lockTaken)
                    Monitor.Exit(identifier);
            }
        }

        // *** These RawOpen functions are accessors ***
        //
        // If everything is readonly (no writing) then we can read from any place
        // otherwise we must not be readonly, and the user WILL write to this file in a stream
        // this means we must backup to the temporary cache folder (unique to this execution PER parent) and use that
        //
        public SafeFileStream RawOpenStreamed(ContentLibrary library, String identifier, object parent, FileMode mode, FileAccess access, FileShare share, ActivityMode runMode)
        {
            // In editor mode the library folder is used directly, with backups. Otherwise a read
            // uses the temp copy if it exists and the library file if not, and a write-only open
            // always targets the temp folder. Once a parent has written a file, its later reads
            // see its own copy.
            if (runMode == ActivityMode.Editor)
            {
                // Load from the known directory
                return RawOpen(library.Directory.FullName, identifier, mode, access, share, true, true);
            }

            String concatFileName = Path.Combine(CreateOrGetStreamedParentTempDirectory(parent), identifier);
            if ((access & FileAccess.Read) != 0) // if will read...
            {
                if (!File.Exists(concatFileName)) // only read the library file if we don't have a local one
                    return RawOpen(library.Directory.FullName, identifier, mode, access, share, true, false);
                // otherwise reuse the one we have
            }
            return RawOpen(concatFileName, mode, access, share, true, false);
        }

        /// <summary>
        /// Opens the identifier's own file, with errors rethrown and backups enabled.
        /// </summary>
        public SafeFileStream RawOpen(ResourceIdentifier identifier, FileMode mode, FileAccess access, FileShare share)
        {
            return RawOpen(identifier.File.FullName, mode, access, share, true, true);
        }

        public static SafeFileStream RawOpen(string directory, string identifier, FileMode mode, FileAccess access, FileShare share, bool throws = false, bool makeBackups = false)
        {
            return RawOpen(Path.Combine(directory, identifier), mode, access, share, throws, makeBackups);
        }

        /// <summary>
        /// With FileMode.Open a missing file returns null even when throws is true. Any other
        /// exception is rethrown only when throws is set, and otherwise gives null.
        /// </summary>
        [DebuggerHidden]
        public static SafeFileStream RawOpen(string filePath, FileMode mode, FileAccess access, FileShare share, bool throws = false, bool makeBackups = false)
        {
            try
            {
                if (mode == FileMode.Open && !File.Exists(filePath))
                    return null;
                return new SafeFileStream(filePath, mode, access, share, makeBackups);
            }
            catch (Exception e)
            {
                if (throws)
                    throw e;
                return null;
            }
        }
    }
}
