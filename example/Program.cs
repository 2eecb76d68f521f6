using System;
using CheckThis;

namespace Example
{
    public class Program
    {
        /// <summary>
        /// Checks SERIAL and tells its age at LAST-RUN-DATE (default: now)
        /// </summary>
        public static void Main(string[] args)
        {
            string serial = args[0];
            DateTime lastRunTime = args.Length > 1 ? DateTime.Parse(args[1]) : DateTime.Now;

            CheckSerial.Test();

            Console.WriteLine("valid: " + CheckSerial.IsNumberValid(serial));
            Console.WriteLine("days old: " + CheckSerial.GetNumberOfDaysOld(serial, lastRunTime));
        }
    }
}
