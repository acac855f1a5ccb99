using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using System;
using System.Diagnostics;
using System.Threading;
using System.Configuration;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    /// <summary>
    /// Distills an object or folder
    /// </summary>
    public class DistillerProcess : IDistillerProcess
    {
        /// <summary>
        /// DistillObject
        /// </summary>
        /// <param name="output"></param>
        /// <param name="postScript"></param>
        /// <returns></returns>
        public bool DistillObject(string output, string postScript)
        {
            Process distProcess = new Process();

            //Process.Start method with file name as first parameter, tweak to a string builder for configurable location
            distProcess.StartInfo.FileName = "acrodist.exe";

            // /n and /o are passed with the output and input paths quoted so paths with spaces
            // stay single arguments.
            string distArgs = "/n /o \"" + output + "\" \"" + postScript + "\"";

            distProcess.StartInfo.Arguments = distArgs;
            distProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            distProcess.Start();

            // 600,000,000 ticks at 100 ns each is 60 seconds; the config override is also read in
            // ticks.
            long baseTimeout = 600000000; //60secs

            //check for overrides in settings
            if (ConfigurationManager.AppSettings["DistillerTimeoutTicks"] != null)
            {
                try
                {
                    baseTimeout = Convert.ToInt64(ConfigurationManager.AppSettings["DistillerTimeoutTicks"]);
                }
                catch
                {
                    baseTimeout = 600000000; //set to 60secs
                }
            }

            // Wall-clock deadline; when it passes, the loop gives up whether or not the output
            // file exists.
            long endTimer = DateTime.Now.Ticks + baseTimeout;      // grab current time

            while (true)
            {
                // The file counts as done as soon as it exists, even if it is still being written;
                // the extra sleep below allows for that.
                if (System.IO.File.Exists(output))
                {
                    break;
                }

                // sleep every 10 milliseconds
                Thread.Sleep(10);

                // check if we should break because of timeout
                if (DateTime.Now.Ticks > endTimer)
                {
                    break;
                }
            }

            //sleep another 0.5 seconds just for surety
            Thread.Sleep(500);

            //kill the distiller process if it hasnt end in order to create the DOCXPDF mail join fields properly
            try
            {
                // Throws when the process has already exited; that is expected and swallowed.
                distProcess.Kill();
            }
            catch
            {
            }

            // Always true, even on timeout; callers must check for the output file themselves.
            return true;
        }
    }
}
