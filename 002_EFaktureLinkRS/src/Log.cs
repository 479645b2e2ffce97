/*
 * Appends a timestamped line made of the date and time, the user name and the text to a log file
 * one directory up. Before that, it moves an older log aside to a file named for yesterday's date.
 * If any of this throws, the exception message is appended instead to a log file in the working
 * directory.
 */
using System;
using System.IO;
using System.Reflection.Emit;
using System.Security.Principal;
using System.Windows;
using System.Windows.Forms;

namespace EFakture_Link_RS
  {
  class Log
    {
    public static void Upis_u_log(string tekst, string userName)
      {
      try
        {
        // Rename fajla: the log up to yesterday is archived before today's first entry is written

        DateTime yesterday = DateTime.Now;
        yesterday = yesterday.AddDays(-1);

        string sourcePath; string destinationPath;
        sourcePath = @"..\log\efakture-link-rs.log";
        // Day and month are not zero-padded, so single-digit days and months give one-digit parts
        // in the archive name.
        destinationPath = @"..\log\efakture-link-rs--" + yesterday.Day.ToString() + "-" + yesterday.Month.ToString() + "-" + yesterday.Year.ToString() + ".log";


        // The archive happens at most once per day: the dated file must not exist yet and the
        // current log must have been last written before today.
        if (!File.Exists(destinationPath) && File.Exists(sourcePath) && File.GetLastWriteTime(sourcePath).Date < DateTime.Today)
          {
          File.Copy(sourcePath, destinationPath);
          File.Delete(sourcePath);
          }

        // Upis u log fajl
 
        using (StreamWriter writer = new StreamWriter(@"..\log\efakture-link-rs.log", true))
          {
          DateTime dTime = DateTime.Now;


          string punTekst = dTime.ToString() + " " + userName + " " + tekst;
          writer.WriteLine(punTekst);
          writer.Close();
          }



        }
      catch (Exception ex)
        {
        // This fallback writes to the working directory, and an exception thrown here is not
        // caught.
        using (StreamWriter writer = new StreamWriter(@".\efakture-link-rs.log", true))
          {
          DateTime dTime = DateTime.Now;

          string punTekst = dTime.ToString() + " " + userName + " " + ex.Message;
          writer.WriteLine(punTekst);
          writer.Close();

          }
        }
      }
    }
  }
