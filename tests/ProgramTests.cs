/*
 * Runs the StackLevelCheckSn8c entry point in-process with a project path and a stack limit,
 * capturing its console output and exit code. Each test writes the shared map into a fresh temp
 * directory, then checks the reported used level, the verdict and the return code.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Xunit;

namespace StackLevelCheckSn8c.Tests
{
    public class ProgramTests
    {
        // Main deepest 3, interrupt deepest 5: the sum is 8 only when the unmatched line is skipped
        // and the upper and mixed case "isr" names count as interrupt handlers.
        private const string Map = "0: main\n1: init\n3: delay\n  9: not_a_level\n2: timer_isr\n4: UART_ISR\n5: Adc_Isr\n";

        private static (int Code, string Output) Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Main's string[] goes inside an object[] because Invoke spreads that array over
                // the parameters, and the int cast requires Main to return int.
                int code = (int)Assembly.Load("StackLevelCheckSn8c").EntryPoint.Invoke(null, new object[] { args });
                return (code, output.ToString());
            }
            finally
            {
                // Restoring in finally keeps later writes from landing in this StringWriter when
                // Main throws.
                Console.SetOut(console);
            }
        }

        private static string WriteProject()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "fw.map"), Map);
            // Only fw.map is written, so the returned fw.prj path serves to point at the directory
            // holding the map.
            return Path.Combine(dir, "fw.prj");
        }

        [Fact]
        public void SumOfMainAndInterruptLevelsIsCheckedAgainstTheLimit()
        {
            string prj = WriteProject();

            (int code, string output) = Run(prj, "8");
            // Used 8 against a limit of 8 returns 0, so reaching the limit exactly passes, while 7
            // below returns -1.
            Assert.Equal(0, code);
            Assert.Contains("Max Stack Level:8, Used:8", output);
            Assert.Contains("Stack Level Check OK", output);

            (code, output) = Run(prj, "7");
            Assert.Equal(-1, code);
            Assert.Contains("Error:Stack Level Overflow,Max Stack Level:7, Current Stack Level:8", output);

            // Under a Turkish culture an uppercase "I" lowercases to a dotless one.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Culture is switched before Run so the program's own case handling executes under
            // tr-TR.
            CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                (code, output) = Run(prj, "8");
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Contains("Used:8", output);
        }

        [Fact]
        public void TooFewArgumentsFail()
        {
            (int code, string output) = Run(WriteProject());
            Assert.Equal(-1, code);
            Assert.Contains("too few parameter", output);
        }

        [Fact]
        public void LimitThatIsNotANumberCountsAsZero()
        {
            (int code, string output) = Run(WriteProject(), "eight");
            Assert.Equal(-1, code);
            // The unparsed limit becomes 0, so the used level of 8 overflows.
            Assert.Contains("Max Stack Level:0, Current Stack Level:8", output);
        }
    }
}
