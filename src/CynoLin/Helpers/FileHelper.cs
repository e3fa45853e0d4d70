/*
 * Saves and loads text files as UTF-8 without a byte-order mark, by default in a folder under the
 * user's application-data directory named after the running executable. SaveFile passes the text
 * to DirectWrite, which writes it to a ".tmp" file beside the target and creates the folder if
 * needed. SaveFile then deletes any existing target and moves the temporary file into place. Both
 * public methods report failure through their result instead of throwing: SaveFile returns false
 * and LoadFile returns an empty string. Paths are joined by plain concatenation, so a custom
 * localPath must end with a separator.
 */
using System;
using System.IO;
using System.Text;

namespace CynoLin.Helpers
{
  public class FileHelper
  {
    /// <summary>
    /// The trailing backslash lets file names be appended directly; for an executable "App.exe"
    /// this is "&lt;ApplicationData&gt;\App\AppData\".
    /// </summary>
    private static readonly string APP_DATA_FOLDER = $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\\{Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName)}\\AppData\\";
    /// <summary>
    /// Passing false to UTF8Encoding leaves out the byte-order mark.
    /// </summary>
    private static Encoding DefaultEncoding = new UTF8Encoding(false);

    public static bool SaveFile(string fileName, string value, string localPath = null)
    {
      var r = false;

      localPath = string.IsNullOrEmpty(localPath) ? APP_DATA_FOLDER : localPath;

      var fullPath = localPath + fileName;

      var tmp = fileName + ".tmp";

      // The target is only touched once the full text has reached the temporary file.
      if (DirectWrite(tmp, value, localPath))
      {
        try
        {
          // File.Move throws if the destination exists, so the old file is deleted first.
          if (File.Exists(fullPath)) File.Delete(fullPath);
          File.Move(localPath + tmp, fullPath);
          File.Delete(localPath + tmp);
          r = true;
        }
        catch (Exception)
        {
        }
      }

      return r;
    }

    /// <summary>
    /// Any read error is swallowed, so the caller cannot tell an empty file from a missing or
    /// unreadable one.
    /// </summary>
    public static string LoadFile(string fileName, string localPath = null)
    {
      var value = string.Empty;

      localPath = string.IsNullOrEmpty(localPath) ? APP_DATA_FOLDER : localPath;

      var fullPath = localPath + fileName;

      if (File.Exists(fullPath))
      {
        try
        {
          value = File.ReadAllText(fullPath, DefaultEncoding);
        }
        catch (Exception)
        {
        }
      }

      return value;
    }

    /// <summary>
    /// Overwrites the file, so a ".tmp" file left behind by an earlier failed save is replaced
    /// rather than extended.
    /// </summary>
    private static bool DirectWrite(string fileName, string value, string localPath)
    {
      var r = true;
      localPath = string.IsNullOrEmpty(localPath) ? APP_DATA_FOLDER : localPath;

      var fullPath = localPath + fileName;
      var fileInfo = new FileInfo(fullPath);
      var directory = fileInfo.DirectoryName;

      if (!Directory.Exists(directory))
      {
        try
        {
          Directory.CreateDirectory(directory);
        }
        catch (Exception)
        {
          r = false;
        }
      }

      if (r)
      {
        try
        {
          // Clamps the buffer to 1..256 characters: 10 chars give 10, 1000 give 256, and empty
          // text gives 1, since StreamWriter rejects a buffer size of zero.
          var writeBuffer = Math.Max(1, Math.Min(value.Length, 256));
          using (var fileStream = new StreamWriter(fullPath, append: false, DefaultEncoding, writeBuffer))
          {
            fileStream.Write(value);
            fileStream.Flush();
            fileStream.Close();
          }
        }
        catch (Exception)
        {
          r = false;
        }
      }

      return r;
    }
  }
}
