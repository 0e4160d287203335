/*
 * Unpacks a zip archive into an existing directory and then starts an application, taking the
 * archive, directory and application paths as the first three arguments. Each path is checked
 * first, and the program stops with a message if one is missing. Extraction overwrites existing
 * files. The archive is deleted only if extraction fully succeeded. The application is started
 * either way.
 */
using Ionic.Zip;
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace Unzipper
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {


                // Fewer than three arguments throws an index exception here, which the outer catch
                // prints before exiting.
                string zipPath = args[0];
                string extractPath = args[1];
                string appPath = args[2];


                if (!File.Exists(zipPath))
                {
                    Console.WriteLine("zip file \"{0}\" does not exist", zipPath);
                    return;
                }

                if (!Directory.Exists(extractPath))
                {
                    Console.WriteLine("Directory \"{0}\" does not exist", extractPath);
                    return;
                }

                if (!File.Exists(appPath))
                {

                    Console.WriteLine("Application file \"{0}\" does not exist", appPath);
                    return;
                }





                System.Threading.Thread.Sleep(2000);

                // The archive is deleted only when every entry was unpacked, so a failed update
                // can be run again.
                if (Unzip(zipPath, extractPath))
                    File.Delete(zipPath);


                // This point is reached even when extraction failed. A start failure is printed by
                // the inner catch and does not reach the outer one.
                Process appProcess = new Process();
              
               
                
                appProcess.StartInfo.FileName = appPath;
            
                // With shell execution off, appPath is launched directly as an executable rather
                // than through a file association, and its output is not redirected.
                appProcess.StartInfo.UseShellExecute = false;
                appProcess.StartInfo.CreateNoWindow = false;
                appProcess.StartInfo.RedirectStandardError = false;
                appProcess.StartInfo.RedirectStandardOutput = false;
                try
                {
                    appProcess.Start();
                    
                }
                catch (Exception ex)
                {
                    Console.Write(ex.ToString());
                }

            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }


        }


        /// <summary>
        /// Returns true only if the archive was read and every entry passed the path check and
        /// extracted. A failing entry is reported and skipped, so the remaining entries are still
        /// extracted.
        /// </summary>
        static bool Unzip(string sZipFile, string targetDirectory)
        {
            bool result = true;
            bool overrideFile = true;
            if (!File.Exists(sZipFile))
            {
                Console.WriteLine("zip file \"{0}\" does not exist", sZipFile);
                return false;
            }


            try
            {


                // The full path with a trailing separator makes the prefix test match only paths
                // inside the directory. For example, "C:\data" becomes "C:\data\", so "C:\data2\x"
                // is rejected.
                string baseDirectory = Path.GetFullPath(targetDirectory);
                if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                    !baseDirectory.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    baseDirectory += Path.DirectorySeparatorChar;
                }

                using (ZipFile zip = ZipFile.Read(sZipFile))
                {


                                                    foreach (ZipEntry e in zip)
                        {
                            Console.Write("Petla ");
                            try
                            {
                                // Resolving ".." here turns entry "../x.txt" under "C:\data\" into
                                // "C:\x.txt". That path fails the prefix check and counts as a
                                // failure.
                                string entryPath = Path.GetFullPath(Path.Combine(baseDirectory, e.FileName));
                                if (!entryPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                                {
                                    Console.WriteLine("zip entry \"{0}\" is outside of the target directory", e.FileName);
                                    result = false;
                                    continue;
                                }

                                e.Extract(targetDirectory, overrideFile ? ExtractExistingFileAction.OverwriteSilently : ExtractExistingFileAction.Throw);

                            }
                            catch (Exception ex)
                            {
                                Console.Write(ex.ToString());
                                result = false;
                            }
                        }
                    
                }







            }
            catch (Exception ex)
            {
                // Errors opening or reading the archive itself land here and make the result
                // false.
                Console.Write(ex.ToString());
                result = false;
            }



            if (result)
                return true;
            else return result;

        }
    }
}
