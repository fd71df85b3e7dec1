/*
 * Wraps a FileStream so that writes land in a temporary copy under the system temp folder and
 * reach the real path only if Success is set (or DisposeSuccessfully is called) before disposal;
 * otherwise the original stays untouched. Before a write, the existing file is also copied into
 * BackupDirectory under a timestamped, GUID-tagged name. Every Stream member forwards to the inner
 * FileStream, and Dispose performs the copy-back and removes the temp file. CopyDir supplies the
 * recursive directory copy used by BackupDir.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Mist
{
  public class SafeFileStream : Stream
  {
    //Location where all backups go
    public static string BackupDirectory;
    /// <summary>
    /// Set to null on disposal, after which every forwarding member throws NullReferenceException.
    /// </summary>
    public FileStream FileStream { get; private set; }
    /// <summary>
    /// Must be true when Dispose runs for the temp file to be copied over FilePath.
    /// </summary>
    public bool Success;
    
    public readonly string FilePath;
    public string Name { get { return FilePath; } }
    /// <summary>
    /// Either FilePath itself or a temp copy; Dispose compares it with FilePath to decide whether a
    /// copy-back and cleanup are needed.
    /// </summary>
    string WorkingFilePath;
    bool Backup;

    static SafeFileStream()
    {
      //Default to user folder
      var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "FileBackups");
      Directory.CreateDirectory(dir);
      BackupDirectory = dir;
    }

    //File format is DATETIME(replace : with -)_GUID_Filename
    //Not using a manifest for now, only using error throws
    public static string GenerateBackupFilePath(string filePathOrFileName)
    {
      var fileName = Path.GetFileName(filePathOrFileName);
      var guid = System.Guid.NewGuid().ToString();
      // Sortable "s" timestamp with colons swapped for dashes, since Windows forbids colons in
      // file names; the GUID keeps two backups made in the same second apart.
      var timestamp = DateTime.Now.ToString("s").Replace(':', '-');

      var backupFileName = timestamp + "_" + guid + "_" + fileName;
      return Path.Combine(BackupDirectory, backupFileName);
    }

    public static string BackupFile(string filePath)
    {
      if (string.IsNullOrWhiteSpace(BackupDirectory))
        return null;
      if (!File.Exists(filePath))
        return null;

      var backupFilePath = GenerateBackupFilePath(filePath);
      // The returned error is not examined, so a failed backup never stops the caller.
      var error = FileOperations.Retry(() => File.Copy(filePath, backupFilePath, true), false, 20, 20);
      return null;
    }

    public static string BackupDir(string dirPath)
    {
      if (string.IsNullOrWhiteSpace(BackupDirectory))
        return null;
      if (!Directory.Exists(dirPath))
        return null;

      var backupDirPath = GenerateBackupFilePath(dirPath);
      // The source folder's own name becomes the last part of the backup name.
      var error = FileOperations.Retry(() => CopyDir.Copy(dirPath, backupDirPath), false, 20, 20);
      return null;
    }

    public static void WriteAllText(string path, string contents, Encoding encoding = null)
    {
      if (encoding == null)
        encoding = Encoding.UTF8;

      using (var fileStream = new SafeFileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
      {
        // leaveOpen is true so disposing the writer does not close the stream; the outer using
        // then does the single disposal after Success is set, which commits the temp file.
        using (var writer = new StreamWriter(fileStream, encoding, 4096, true))
        {
          writer.Write(contents);
          writer.Flush();
          fileStream.Success = true;
        }
      }
    }
    
    //* Throws Except:
    ///*ANY FileStream Except
    //* UnauthorizedAccessException * PathTooLongException
    public SafeFileStream(string filePath, FileMode mode, FileAccess access, FileShare share, bool backupFile = true)
      : base()
    {
      FilePath = filePath;
      Backup = backupFile;

      var fileName = Path.GetFileName(filePath);
      var tempPath = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString() + "_" + fileName);

      var workingFilePath = filePath;
      // Only writable opens other than CreateNew are redirected; CreateNew fails if the file
      // exists, so there is no existing content to guard.
      if (mode != FileMode.CreateNew && access.HasFlag(FileAccess.Write))
      {
        //Copy the original file to a temp one, work optimistically/directly from out disk
        if (File.Exists(filePath))
        {
          // error is null when the copy succeeded; otherwise the real path is opened directly,
          // with no temp copy in between.
          var error = FileOperations.Retry(() => File.Copy(filePath, tempPath, true), false, 20, 20);
          //Use temp file instead!
          if (error == null)
          {
            workingFilePath = tempPath;
            share |= FileShare.ReadWrite;
          }
          //Some random error, just try to use the normal file
        }
        else
        {
          // No file exists yet, yet writes still go to the temp path, so a half-written file never
          // appears at FilePath unless committed.
          workingFilePath = tempPath;
          share |= FileShare.ReadWrite;
        }

        //Backup from file path
        if (backupFile)
          BackupFile(filePath);
      }

      WorkingFilePath = workingFilePath;
      FileOperations.Retry(() => FileStream = File.Open(workingFilePath, mode, access, share), true, 20, 20);
    }

    public override bool CanRead { get { return FileStream.CanRead; } }
    public override bool CanSeek { get { return FileStream.CanSeek; } }
    public override bool CanWrite { get { return FileStream.CanWrite; } }
    public override long Length { get { return FileStream.Length; } }
    public override long Position { get { return FileStream.Position; } set { FileStream.Position = value; } }

    public override void Flush()
    {
      FileStream.Flush();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      return FileStream.Read(buffer, offset, count);
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      return FileStream.Seek(offset, origin);
    }

    public override void SetLength(long value)
    {
      FileStream.SetLength(value);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      FileStream.Write(buffer, offset, count);
    }

    public void DisposeSuccessfully()
    {
      Success = true;
      Dispose(true);
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);

      // The null check makes repeated disposal a no-op; Close depends on it because base.Close
      // already calls Dispose(true).
      if(FileStream != null)//If we already disposed, skip
      {
        FileStream.Flush();
        FileStream.Dispose();
        FileStream = null;

        //If we're done with the file, copy it from temp to the path
        if(Success && WorkingFilePath != FilePath)
          FileOperations.Retry(() => File.Copy(WorkingFilePath, FilePath, true), true, 20, 20);
        // The temp file is deleted whether or not it was committed.
        if (WorkingFilePath != FilePath)
          FileOperations.Retry(() => File.Delete(WorkingFilePath), false, 20, 20);
      }
    }

    public override void Close()
    {
      base.Close();
      Dispose(true);
    }
  }

  //http://stackoverflow.com/questions/58744/copy-the-entire-contents-of-a-directory-in-c-sharp
  class CopyDir
  {
    public static void Copy(string sourceDirectory, string targetDirectory)
    {
      var diSource = new DirectoryInfo(sourceDirectory);
      var diTarget = new DirectoryInfo(targetDirectory);

      CopyAll(diSource, diTarget);
    }

    /// <summary>
    /// Files already in the target are overwritten, and CreateDirectory does nothing if the target
    /// exists.
    /// </summary>
    public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
    {
      Directory.CreateDirectory(target.FullName);

      // Copy each file into the new directory.
      foreach (FileInfo fi in source.GetFiles())
        fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);

      // Copy each subdirectory using recursion.
      foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
      {
        DirectoryInfo nextTargetSubDir =
            target.CreateSubdirectory(diSourceSubDir.Name);
        CopyAll(diSourceSubDir, nextTargetSubDir);
      }
    }
  }
}
