/*
 * Wraps zip creation and extraction so that failures come back as a (success, error) tuple instead
 * of an exception. Creation runs on a thread-pool task and zips either a whole directory or a
 * single file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace EFakture_Link_RS
  {
  public static class ZipHelpers
    {
    public static async Task<(bool success, Exception error)> CreateEntryFromAnyAsync(string sourceName, string zipFileName)
      {
      return await Task.Run(() =>
      {
        try
          {
          // GetAttributes throws if the source does not exist, which returns (false, ex).
          if (File.GetAttributes(sourceName).HasFlag(FileAttributes.Directory))
            {
              // CreateFromDirectory throws if the zip file already exists, while File.Create in
              // the single-file branch overwrites it.
              ZipFile.CreateFromDirectory(sourceName, zipFileName);
            }
          else
            {
            // using "file" for "entryName" to avoid the directory you are zipping is also inclusive
            using (ZipArchive archive = new ZipArchive(File.Create(zipFileName), ZipArchiveMode.Create))
              {
              archive.CreateEntryFromFile(sourceName, Path.GetFileName(sourceName));
              }
            }
          return (true, null);
          }
        catch (Exception ex)
          {
          return (false, ex);
          }
      });
      }

    public static (bool success, Exception error) Unzip(string zipFileName, string unzipPath)
      {
      try {
            // the target is cleared, so files already there don't stop the extraction
            if (Directory.Exists(unzipPath)) {
              // The recursive delete removes everything under unzipPath, including files that do
              // not come from the archive.
              Directory.Delete(unzipPath, true);
              }
            ZipFile.ExtractToDirectory(zipFileName, unzipPath);

            return(true, null);
           }

      catch (Exception ex) 
            {
            return(false, ex);
            }
          
      }
    }
  }
