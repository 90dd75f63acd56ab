// Beispiel-Setup der Beispielinstallation: "installiert", indem es Registry-Werte (HKLM) einträgt,
// wie es ein echtes Setup für die installierte Version tut.
// Aufruf: setup.exe SCHLÜSSEL NAME WERT [SCHLÜSSEL NAME WERT ...] [/exit:CODE]
using System;
using Microsoft.Win32;

static class Setup
{
    static int Main(string[] args)
    {
        int exitCode = 0;
        var values = new System.Collections.Generic.List<string>();
        foreach (var arg in args)
        {
            if (arg.StartsWith("/exit:")) exitCode = int.Parse(arg.Substring(6));
            else values.Add(arg);
        }
        for (int i = 0; i + 2 < values.Count; i += 3)
        {
            var key = values[i].StartsWith(@"HKLM\") ? values[i].Substring(5) : values[i];
            using (var k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue(values[i + 1], values[i + 2]);
            }
        }
        return exitCode;
    }
}
