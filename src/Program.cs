/*
 * Checks a project's stack use against a limit: Main takes the project path and a maximum from the
 * arguments, GetStackLevel scans the map file beside that path, and Main returns 0 when the total
 * fits and -1 otherwise. GetStackLevel keeps one maximum for interrupt routines and one for all
 * other functions, and returns their sum.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;


namespace StackLevelCheckSn8c
{
    class Program
    {
        private static int Main(string[] args)
        {
            Console.WriteLine("\n=============================================================");
            Console.WriteLine("StackLevelCheckSn8c.exe v1.0");
            if (args.Length < 2)
            {
                Console.WriteLine("StackLevelCheckSn8c.exe:too few parameter to run this program");
                return -1;
            }
            int maxStackLevel = 0;
            // If args[1] is not a number, TryParse leaves 0, so any nonzero use fails the check.
            int.TryParse(args[1], out maxStackLevel);
            int currentStackLevel = GetStackLevel(args[0]);
            if (currentStackLevel > maxStackLevel)
            {
                Console.WriteLine("Error:Stack Level Overflow,Max Stack Level:{0}, Current Stack Level:{1}", maxStackLevel, currentStackLevel);
                return -1;
            }
            Console.WriteLine("Max Stack Level:{0}, Used:{1}", maxStackLevel, currentStackLevel);
            Console.WriteLine("Stack Level Check OK");
            return 0;
        }

        private static int GetStackLevel(string prjPath)
        {
            int mainMaxStackLevel = 0;//主程式的
            int interruptMaxStackLevel = 0;//中断程式的
            // Opens the .map file with the project's base name, so "fw.prj" gives "fw.map".
            StreamReader reader = new StreamReader(Path.ChangeExtension(prjPath, ".map"));
            string oneRowTxt = "";
            // Matches lines such as "12: main", with the depth in group 1 and the function name in
            // group 2.
            string pattern = @"^(\d+):\s*(.+)";
            while ((oneRowTxt = reader.ReadLine()) != null)
            {
                Match match = Regex.Match(oneRowTxt, pattern);
                if (match.Success)
                {
                    int currentStackLevel = 0;
                    int.TryParse(match.Groups[1].Value, out currentStackLevel);
                    string currentFunctionName = match.Groups[2].Value;
                    // The suffix test ignores case, so "Timer_ISR" counts as an interrupt routine.
                    if (currentFunctionName.ToLowerInvariant().EndsWith("isr", StringComparison.Ordinal))
                    {
                        if (currentStackLevel > interruptMaxStackLevel)
                        {
                            interruptMaxStackLevel = currentStackLevel;
                        }
                    }
                    else
                    {
                        if (currentStackLevel > mainMaxStackLevel)
                        {
                            mainMaxStackLevel = currentStackLevel;
                        }
                    }
                }
            }
            reader.Close();
            // Lines "3: main" and "2: tmr_isr" give 3 + 2 = 5.
            return mainMaxStackLevel + interruptMaxStackLevel;
        }
    }
}
