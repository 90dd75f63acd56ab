// Sample setup of the sample installation: it "installs" by writing registry values (HKLM),
// as a real setup does for the installed version.
// Usage: setup.exe KEY NAME VALUE [KEY NAME VALUE ...] [/exit:CODE]
// (KEY separated by '/' or '\', e.g. HKLM/Software/Tallatix/Installiert/Demo)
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
            var key = values[i].Replace('/', '\\');
            key = key.StartsWith(@"HKLM\") ? key.Substring(5) : key;
            using (var k = Registry.LocalMachine.CreateSubKey(key))
            {
                k.SetValue(values[i + 1], values[i + 2]);
            }
        }
        return exitCode;
    }
}
