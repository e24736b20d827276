// The start program: `dotnet run --project example`, then one command a line (see README.md).
using System;
using System.Globalization;

namespace Example
{
    /// <summary>
    /// Reads commands from standard input one line at a time, echoes each with "&gt; " and runs it
    /// on a single GameHost, then prints the new description. A command that fails with a bad name,
    /// a bad number or a missing argument prints "? " and the message, and no description follows.
    /// The loop ends after a quit command or at end of input; in the second case the host is quit
    /// here so the quit message is still sent.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            GameHost host = new GameHost();
            Console.WriteLine(host.Describe());
            string line;
            // HasQuit is tested before reading, so no further line is read after a quit.
            while (!host.HasQuit && (line = Console.ReadLine()) != null)
            {
                // Runs of spaces collapse, so "  tap  10 20 " becomes [tap, 10, 20]. A blank line
                // is skipped without an echo.
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                Console.WriteLine("> " + line.Trim());
                try
                {
                    Run(host, words);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
                {
                    // A missing argument such as "wait" alone raises IndexOutOfRangeException, and
                    // "wait x" raises FormatException. Both land here. Any other exception is not
                    // caught and ends the program.
                    Console.WriteLine("? " + e.Message);
                    continue;
                }
                Console.WriteLine(host.Describe());
            }
            // When input runs out before a quit command, the quit message is still sent once.
            if (!host.HasQuit) host.Quit();
            Console.WriteLine("quit");
        }

        private static void Run(GameHost host, string[] words)
        {
            switch (words[0])
            {
                case "click":
                    // False means the button is hidden or not interactable. A frame has still
                    // passed in that case.
                    if (!host.Click(words[1])) Console.WriteLine("(" + words[1] + " can't be pressed now)");
                    break;
                case "tap":
                    // With only one number the tap falls back to the centre; words after the
                    // second number are ignored.
                    if (words.Length >= 3) host.Tap(Number(words[1]), Number(words[2]));
                    else host.Tap();
                    break;
                case "wait": host.Wait(Number(words[1])); break;
                case "back": host.Back(); break;
                case "rotate": host.Rotate(); break;
                case "suspend": host.Suspend(); break;
                case "resume": host.Resume(); break;
                case "quit": host.Quit(); break;
                default: throw new ArgumentException("commands: click NAME, tap [X Y], wait SECONDS, back, rotate, suspend, resume, quit");
            }
        }

        private static float Number(string word)
        {
            // The invariant culture makes "." the decimal point whatever the machine's locale.
            return float.Parse(word, CultureInfo.InvariantCulture);
        }
    }
}
