/*
 * Runs as a Windows service that keeps a local photo folder filled from a remote server. Each pass
 * lists two FTP directories in detail form and picks out the names that have no local file or only
 * an empty one. It then downloads each of those files over HTTP into c:\Distripedidos\Fotos under
 * an upper-cased name. One pass starts on a thread-pool thread when the object is built, and after
 * OnStart a one-second timer starts more passes, with tmplock letting only one pass run at a time.
 * A failed listing goes to the event log, while a failed single download is dropped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.ServiceProcess;
using System.Timers;


namespace launcherservice
{
    public class launcherDS : ServiceBase
    {
        /// <summary>
        /// Created in the constructor but only started by OnStart, so ticks begin once the service
        /// manager starts the service.
        /// </summary>
        System.Timers.Timer tmptimer =  null;
        // Held by the pass that runs, so that two passes never run at once.
        object tmplock = new object();
        private System.ComponentModel.IContainer components = null;
        public launcherDS()
        {
            InitializeComponent();
            // The first pass starts in the background while the object is being built, so the
            // service's start does not wait for its downloads.
            System.Threading.ThreadPool.QueueUserWorkItem(delegate
            {
                lock (tmplock)
                {
                    BajarMarcas(); //baja las fotpos de las marcas
                    Bajar();
                }
            });

            // The interval is 1000 ms, and Elapsed is raised on pool threads, so without the lock
            // in the handler a slow pass would overlap the next ticks.
            tmptimer = new System.Timers.Timer(1000);
            tmptimer.Elapsed += new System.Timers.ElapsedEventHandler(tmptimer_elapsed);                        
        }
        /// <summary>
        /// Each tick that gets the lock runs the same two passes as the constructor, in the same
        /// order.
        /// </summary>
        private void tmptimer_elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that comes while a pass still runs is skipped.
            if (!System.Threading.Monitor.TryEnter(tmplock))
            {
                return;
            }
            // The try begins only after TryEnter has succeeded, so the finally never calls Exit on
            // a lock this tick does not hold.
            try
            {
                var filepath = @"c:\log1.txt";                
                // The log is opened in append mode and gets one line per tick that runs, written
                // before that tick's downloads.
                TextWriter sw = new StreamWriter(filepath, true);
                sw.WriteLine(DateTime.Now.ToString() + "Tarea Ejecutada");
                BajarMarcas();
                Bajar();
                sw.Close();
            }
            catch (Exception ex)
            {
                // Errors from opening the log file land here and are recorded in the Windows event
                // log.
                EventLog.WriteEntry("Error", ex.Message);
            }
            finally
            {
                System.Threading.Monitor.Exit(tmplock);
            }
        }
        /// <summary>
        /// Reports connectivity as whether a DNS lookup of the host name succeeds; any failure
        /// gives false.
        /// </summary>
        public bool Conectado()
        {
            try
            {
                try
                {
                    Dns.GetHostEntry("www.google.com");                    
                    return true;
                }
                catch
                {                    
                    return false;
                }
            }
            catch
            {
                return false;               
            }
        }
        
        /// <summary>
        /// Downloads the files listed in the FotosMarcas directory; it differs from Bajar only in
        /// the listing address.
        /// </summary>
        public void BajarMarcas()
        {
            try
            {
                string FTPUser = "FTP_USER";
                string FTPPass = "FTP_PASSWORD";
                string FTPAddress = "ftp://ftp.photo-host.example/FotosMarcas";
                string DestinationFolder = @"c:\Distripedidos\Fotos\";

                FtpWebRequest request = (FtpWebRequest)FtpWebRequest.Create(FTPAddress);
                // The detailed listing returns one text line per entry, and GetFilesToDownload
                // cuts the date and name from those lines by fixed column positions.
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                // A null proxy sends the request straight to the server instead of through the
                // system default proxy.
                request.Proxy = null;
                request.EnableSsl = false;
                request.Credentials = new NetworkCredential(FTPUser, FTPPass);
                StreamReader streamReader = new StreamReader(request.GetResponse().GetResponseStream());
                string ftpList = streamReader.ReadToEnd();
                streamReader.Close();

                string[] filesToDownload = GetFilesToDownload(ftpList);
                foreach (string s in filesToDownload)
                {
                    // Each file has its own try, so one failed download does not stop the rest of
                    // the list.
                    try
                    {
                        DownloadFTP(DestinationFolder, s.Trim(), FTPUser, FTPPass);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Error", ex.Message);
            }
        }

        /// <summary>
        /// Lists the server's root directory and fetches its missing or empty files into the same
        /// folder as BajarMarcas.
        /// </summary>
        public void Bajar()
        {
            try
            {
                string FTPUser = "FTP_USER";
                string FTPPass = "FTP_PASSWORD";
                string FTPAddress = "ftp://ftp.photo-host.example";
                string DestinationFolder = @"c:\Distripedidos\Fotos\";

                FtpWebRequest request = (FtpWebRequest)FtpWebRequest.Create(FTPAddress);
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                request.Proxy = null;
                request.EnableSsl = false;
                request.Credentials = new NetworkCredential(FTPUser, FTPPass);
                StreamReader streamReader = new StreamReader(request.GetResponse().GetResponseStream());
                string ftpList = streamReader.ReadToEnd();
                streamReader.Close();

                string[] filesToDownload = GetFilesToDownload(ftpList);
                foreach (string s in filesToDownload)
                {
                    try
                    {
                        DownloadFTP(DestinationFolder, s.Trim(), FTPUser, FTPPass);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Error", ex.Message);
            }
        }   

        protected override void OnStart(string[] args)
        {
            tmptimer.Start();
        }

        protected override void OnStop()
        {
            tmptimer.Stop();
        }

        /// <summary>
        /// Returns the listed names that need downloading, meaning those whose local copy is absent
        /// or has zero length. A zero-length local copy is deleted first so that the download
        /// writes a fresh file.
        /// </summary>
        private string[] GetFilesToDownload(string ftpList)
        {
            string DestinationFolder = "c:/Distripedidos/Fotos";
            List<string> listado = new List<string>();
            List<string> listadoFilesTMP = new List<string>();
            List<string> listadoDatesTMP = new List<string>();
            string date = "";
            char[] delimitador = new char[] {'\n', '\r'};
            // Splitting on both \r and \n turns each CRLF into an empty string between lines, and
            // those empty strings are skipped below.
            string[] result = ftpList.Split(delimitador);
            string datestr = "";
            string filestr = "";
            foreach (string s in result)
            {
                if (s!="")            
                {                    
                    // Chars 28 to 40 are taken as the date and everything from char 57 on as the
                    // name. A non-empty line shorter than 57 chars throws here, and the caller's
                    // outer catch then logs it and ends that pass.
                    datestr = s.Substring(28, 13);
                    filestr = s.Substring(57, s.Length - 57);
                    listadoDatesTMP.Add(datestr);
                    listadoFilesTMP.Add(filestr.Trim());
                }
            }
            // a indexes the parallel date list and is advanced for every name, skipped ones
            // included, so names and dates stay paired.
            int a = 0;
            foreach (string s in listadoFilesTMP)
            {
                // Entries that are empty, the directory markers "." and "..", or names that
                // resolve outside the photo folder are never queued.
                if (s != "" && s != ".." && s!="." && IsInsideFolder(DestinationFolder, System.IO.Path.Combine(DestinationFolder, s)))
                {
                    date = listadoDatesTMP[a].Trim();
                    string FilePath = System.IO.Path.Combine(DestinationFolder, s);
                    if (System.IO.File.Exists(FilePath))
                    {
                        System.IO.FileInfo info = new System.IO.FileInfo(FilePath);
                        if (info.Length == 0)
                        {
                            TryToDelete(FilePath);
                            listado.Add(s);
                        }
                    }
                    else
                    {
                        listado.Add(s);
                    }
                }
                a++;
            }
            return listado.ToArray();
        }

        /// <summary>
        /// Resolves both paths and tests whether path lies under folder. For example, folder
        /// c:/Distripedidos/Fotos gives the root c:\Distripedidos\Fotos\, so a.jpg passes while
        /// ..\x.jpg resolves to c:\Distripedidos\x.jpg and fails. Paths that GetFullPath rejects
        /// give false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                // Adding exactly one separator stops a sibling such as c:\Distripedidos\FotosOld
                // from matching by prefix.
                string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only IOException is caught, so other failures, such as a denied access, reach the
        /// caller.
        /// </summary>
        private static bool TryToDelete(string f)
        {
            try
            {
                File.Delete(f);
                return true;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// The file is fetched over HTTP with WebClient despite the method's name, and any
        /// exception is caught and dropped here.
        /// </summary>
        public static void DownloadFTP(string LocalDirectory, string RemoteFile, string Login, string Password)
        {
            try
            {
                string IMAGENWEB = "http://www.photo-host.example/FotosDistri/" + RemoteFile;
                WebClient wb = new WebClient();

                // The local name is upper-cased, and the folder check runs on that final name
                // before anything is written.
                string localFile = "c:/Distripedidos/Fotos/" + RemoteFile.ToUpper();
                if (!IsInsideFolder("c:/Distripedidos/Fotos", localFile))
                {
                    return;
                }

                wb.DownloadFile(IMAGENWEB, localFile);               
            }
            catch (Exception ex)
            {
            }
        }         
        /// <summary>
        /// Releases the designer container if one was set, then lets ServiceBase release its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "Service1";
        }

        #endregion
    }
}
