//===========================================
//
//===========================================
namespace TMachInfo 
{
    using System;
    using System.IO;
    using System.Globalization;
    using libTMachInfo;
    using System.Diagnostics;

    class CFileInfo
    {
        public CMachInfo.ReturnCode DeleteFile(string sPathFile)
        {
            CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;
            try
            {
                string sEnvAppDataPath = System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
                // GetFullPath resolves relative parts and ".." first, so the prefix test sees the
                // final path.
                sPathFile = Path.GetFullPath(sPathFile);
                // The root must be set, and the file must lie below it. The added separator keeps
                // a sibling folder whose name only starts the same from matching, and the folder
                // path itself never matches. Case is ignored.
                if ( string.IsNullOrEmpty(sEnvAppDataPath) == true )
                {
                    throw new Exception("ALLUSERSPROFILE environment variable not defined!");
                }
                else if( !sPathFile.StartsWith( Path.GetFullPath(sEnvAppDataPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, true, CultureInfo.InvariantCulture)  )  
                {
                    throw new UnauthorizedAccessException("Invalid path specified!");
                }
                else
                {
                    if( File.Exists(sPathFile) )
                    {
                        File.Delete(sPathFile);
                    }
                    else
                    {
                        // A missing file is reported as fileNotFound rather than treated as
                        // already deleted.
                        rc = CMachInfo.ReturnCode.fileNotFound;
                    }
                }
            }
            catch( FileNotFoundException )
            {
                rc = CMachInfo.ReturnCode.fileNotFound;
            }
            catch( UnauthorizedAccessException )
            {
                rc = CMachInfo.ReturnCode.accessDenied;
            }
            catch( Exception )
            {
                rc = CMachInfo.ReturnCode.unknownWMI;
            }
            return rc;
        }

        /// <summary>Get attributes of a file.</summary>
        /// <param name="nSizeFile">[out] Size in byte of the file.</param>
        /// <param name="sFilePath">Path of the file.</param>
        /// <returns>Return code</returns>
        public CMachInfo.ReturnCode GetFileSize(ref long nSizeFile, string sFilePath)
        {
            // Reset first so that every failure returns size 0.
            nSizeFile = 0;
            CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;

            try
            {
                FileInfo fileInfo = new FileInfo(sFilePath);
                // Length throws FileNotFoundException for a missing file or a directory path,
                // which gives fileNotFound.
                nSizeFile = fileInfo.Length;
            }
            catch( FileNotFoundException ) 
            {
                rc = CMachInfo.ReturnCode.fileNotFound;
            }
            catch( UnauthorizedAccessException )
            {
                rc = CMachInfo.ReturnCode.accessDenied;
            }
            catch ( Exception )
            {
                rc = CMachInfo.ReturnCode.unknownWMI;
            }

            return rc;
        }


        /// <summary>Get date and time attributes of a file.</summary>
        /// <param name="sFilePath">[in] Path of the file.</param>
        /// <param name="sDateOut">[out] Date and time of the file written in the local computer.</param>
        /// <returns>Return code</returns>
        public CMachInfo.ReturnCode GetFileDateTime(ref string sDateOut, string sFilePath) 
        {
          
            CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;
            // A found file gives its last write time in UTC. A missing file or a failed read still
            // returns a string, the current local time, next to the error code.
            DateTime dateOut = System.DateTime.Now;

            try
            {
                if(File.Exists(sFilePath))
                {
                    dateOut = System.IO.File.GetLastWriteTimeUtc(sFilePath);
                }
                else 
                {
                    rc = CMachInfo.ReturnCode.fileNotFound;
                }
            }
            catch( Exception ) 
            {
                rc = CMachInfo.ReturnCode.unknownWMI;
            }

            // The invariant culture keeps the text format the same whatever the machine's locale.
            sDateOut = dateOut.ToString(System.Globalization.CultureInfo.InvariantCulture);
            
            return rc;
        }

        /// <summary>Get version of a file.</summary>
        /// <param name="sFilePath">[in] Path of the file.</param>
        /// <param name="sVerOut">[out] Version of the file to be returned.</param>
        /// <returns>Return code</returns>
        public CMachInfo.ReturnCode GetFileVersion(ref string sVerOut, string sFilePath)
        {
            CMachInfo.ReturnCode rc = CMachInfo.ReturnCode.Success;

            try
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(sFilePath);
                sVerOut = string.Format("{0}.{1}.{2}.{3}", fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, fvi.FilePrivatePart);
            }
            catch( FileNotFoundException )
            {
                rc = CMachInfo.ReturnCode.fileNotFound;
            }
            catch( Exception )
            {
                rc = CMachInfo.ReturnCode.unknownWMI;
            }
        
            return rc;
        }
    }
}
