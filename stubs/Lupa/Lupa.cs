// Stand-in for the Lupa magnifier (c:\Lupa\Lupa.exe): a process named Lupa that
// shows nothing and stays open until it is ended.
System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
