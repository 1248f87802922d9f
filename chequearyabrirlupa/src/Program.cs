/*
 * Starts c:\Lupa\Lupa.exe unless another process named "Lupa" is already running. Main checks the
 * process list first and launches only when no match is found; both helpers swallow exceptions and
 * return false.
 */
using System;

namespace chequearyabrirlupa
{
    class Program
    {
        static void Main(string[] args)
        {
            // A failed scan returns false, so an error while listing processes still leads to a
            // launch attempt.
            if (IsExecutingApplication())
            {
                // nada que hacer, ya se esta ejecutando la aplicacion
            }
            else
            { 
                AbrirAplicacion();
            }
        }

        public static bool AbrirAplicacion()
        {
            bool exito = false;
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();

                process.StartInfo.FileName = @"c:\Lupa\Lupa.exe";
                process.StartInfo.CreateNoWindow = true;
                // Getting past Start without an exception is the only case that yields true; Main
                // ignores the result.
                process.Start();
                exito = true;
            }
            catch (Exception ex)
            {
                exito = false;
            }
            return exito;
        }
        private static bool IsExecutingApplication()
        {
            try
            {
                System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();

                foreach (System.Diagnostics.Process process in processes)
                {
                    // Skips this process so the launcher never matches itself if it is also named
                    // Lupa.
                    if (process.Id != currentProcess.Id)
                    {
                       if (process.ProcessName.Equals("Lupa"))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
