/*
 * Validates fixed-layout serial numbers made of a three-letter type code followed by three
 * six-digit groups, each group decoding to a 16-bit value. IsNumberValid accepts a serial when its
 * third group equals the first group mixed by transform under a key, which is itself transform of
 * the packed code and the second group. GetNumberOfDaysOld reads the first group as days since
 * 1970-01-01. ConvertCode packs a code into an integer, and GetCodeFromSerial maps such an integer
 * back to a known code.
 */
using System;

namespace CheckThis
{
    public class CheckSerial 
    {
        /// <summary>
        /// the code class structure
        /// </summary>
        private struct Code
        {
            /// <summary>
            /// Prefixes are compared through ConvertCode; Unknown is only ever a fallback result of
            /// GetCodeFromSerial.
            /// </summary>
            public const string Repackager = "REP";
            public const string Developer = "DEV";
            public const string Trial = "TRL";
            public const string Unknown = "UNK";
        }

        public static void Test()
        {
            // Round trip that packs "REP" and maps it back; the returned code is discarded.
            int tempCode = ConvertCode(Code.Repackager);

            GetCodeFromSerial(tempCode);
        }

        /// <summary>
        /// Gets the number of days old this serial is
        /// </summary>
        public static int GetNumberOfDaysOld(string stringIn, DateTime lastRunTime)
        {
            // The group after the prefix holds the issue day; Substring and decoding sit outside
            // the try, so a string shorter than 9 characters or with non-digit characters in that
            // group throws to the caller.
            string dateString = stringIn.Substring(3, 6);
            int daysSinceThen = GetNumberFrom6DigitStr(dateString);
            double secondsSinceThen = daysSinceThen * 60 * 60 * 24;

            try
            {
                // Example: a group decoding to 19000 with lastRunTime 19010 days after 1970-01-01
                // gives 10; Convert.ToInt32 rounds a fractional day to the nearest whole number.
                TimeSpan timeSinceEpoch = lastRunTime - new System.DateTime(1970, 1, 1);
                int SecondsNow = (int)timeSinceEpoch.TotalSeconds;
                double secondsSinceDate = SecondsNow - secondsSinceThen;
                int daysTotal = Convert.ToInt32(secondsSinceDate / 60 / 60 / 24);
                return daysTotal;
            }
            catch (Exception)
            {

            }

            // Reached only when the time arithmetic throws.
            return 0;
        }

        /// <summary>
        /// Determines if a specfied serial number is valid
        /// </summary>
        public static bool IsNumberValid(string stringIn)
        {
            //catch any random exceptions
            try
            {
                // Shorter strings would make the later Substring calls throw; characters beyond
                // the first 21 are ignored.
                if (stringIn.Length < 21)
                {
                    return false;
                }

                string code = stringIn.Substring(0, 3);
                string numberA = stringIn.Substring(3, 6);

                string numberB = stringIn.Substring(9, 6);
                string numberC = stringIn.Substring(15, 6);

                int tCode = ConvertCode(code);
                int tNumberA = GetNumberFrom6DigitStr(numberA);
                int tNumberB = GetNumberFrom6DigitStr(numberB);
                int tNumberC = GetNumberFrom6DigitStr(numberC);

                // The key depends on the prefix and group B, and C must equal group A mixed by
                // that key; any parse failure lands in the catch and yields false.
                int key = transform(tCode, tNumberB);
                int actualNumberC = transform(tNumberA, key);

                if (actualNumberC.Equals(tNumberC))
                {
                    return true;
                }

            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Converts a 6 digit number to a 16 bit integer number
        /// </summary>
        private static int GetNumberFrom6DigitStr(string theNumber)
        {
            int binaryCutter = 255;

            if (theNumber.Length < 6)
            {
                return -1;
            }

            // The first three digits form the low byte and the last three the high byte, each
            // masked to 0..255, so "300001" gives (300 & 255 = 44) | (1 << 8 = 256) = 300.
            string lowPart = theNumber.Substring(0, 3);
            string highPart = theNumber.Substring(3, 3);

            //convert them both to an integer
            int tLowPart = Convert.ToInt32(lowPart);
            int tHighPart = Convert.ToInt32(highPart);

            //mask both parts
            tLowPart = tLowPart & binaryCutter;
            tHighPart = tHighPart & binaryCutter;

            //combine the two bytes
            int wholeNumber = tLowPart | (tHighPart << 8);

            return wholeNumber;
        }

        /// <summary>
        /// Performs a binary hashing function to generate a key
        /// </summary>
        private static int bitHash(int theNumber, int thisIndex)
        {
            // Only the low 16 bits of theNumber are examined.
            int thisNumber = 0;
            int iterator = 0;

            int mask = 1;

            while (iterator < 16)
            {
                // Each set bit adds its distance from thisIndex; e.g. theNumber 5 (bits 0 and 2)
                // with thisIndex 1 sums 1 + 1 = 2.
                if ((mask & theNumber) > 0)
                {

                    //calc distance from bit
                    int dist = iterator - thisIndex;

                    if (dist < 0)
                    {
                        dist = dist * -1;
                    }

                    thisNumber += dist;
                }

                iterator++;
                mask = mask << 1;
            }

            // The sum is never negative, so the result is always 0 to 3, matching the four cases
            // in transform.
            return thisNumber % 4;
        }

        private static int transform(int theNumber, int theTransformer)
        {
            int thisNumber = 0;
            int iterator = 0;

            int currentBit = 1;

            while (iterator < 16)
            {
                //actually get a number
                int transformedNum = 0;

                // Output bit i is copied from bit i of the number, its complement, the transformer
                // or its complement, chosen by the transformer's bit pattern around position i.
                switch (bitHash(theTransformer, iterator))
                {
                    case 0:
                        transformedNum = theNumber;
                        break;
                    case 1:
                        transformedNum = ~theNumber;
                        break;
                    case 2:
                        transformedNum = theTransformer;
                        break;
                    case 3:
                        transformedNum = ~theTransformer;
                        break;
                }

                // Masking with currentBit keeps only bit i, so the negative complements add no
                // higher bits and the result stays within 0..65535.
                int bit = currentBit & transformedNum;
                thisNumber = thisNumber | bit;

                iterator++;

                currentBit = currentBit << 1;
            }

            return thisNumber;
        }

        /// <summary>
        /// Gets a code from a serial number
        /// </summary>
        private static string GetCodeFromSerial(int codeIn)
        {
            // Each known code is packed again for comparison; any other value gives Unknown.
            if (codeIn.Equals(ConvertCode(Code.Developer)))
            {
                return Code.Developer;
            }

            if (codeIn.Equals(ConvertCode(Code.Repackager)))
            {
                return Code.Repackager;
            }

            if (codeIn.Equals(ConvertCode(Code.Trial)))
            {
                return Code.Trial;
            }

            return Code.Unknown;
        }

        /// <summary>
        /// Converts a three letter code to a three byte code
        /// </summary>
        private static int ConvertCode(string code)
        {
            // Reads the UTF-16 character codes of the first three characters; a shorter string
            // throws.
            int stringValA = Convert.ToInt32(code[0]);
            int stringValB = Convert.ToInt32(code[1]);
            int stringValC = Convert.ToInt32(code[2]);

            // Characters are shifted by 0, 4 and 8 bits and XORed, so their bits overlap; "REP"
            // gives 82 ^ 1104 ^ 20480 = 21506.
            int stringVals = (stringValA) ^ (stringValB << 4) ^ (stringValC << 8);

            return stringVals;
        }
    }
}
