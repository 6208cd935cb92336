// The stand-in phone's console: prints the screen, then runs each line of standard input as a command and prints the screen again.
using System;
using WelriVo.Device;

using var phone = Handset.Start();
Console.WriteLine(phone.Run("show"));
for (string line; (line = Console.ReadLine()) != null;)
    if (line.Trim().Length > 0) Console.WriteLine("$ " + line.Trim() + "\n" + phone.Run(line));
