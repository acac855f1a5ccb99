using System;
using System.Security.Cryptography;

namespace VELTATIA.TRS.Common.Utility.Helper
{
    public static class RandomHelper
    {
        private static readonly RandomNumberGenerator _rngCrypto = RandomNumberGenerator.Create();
        /// <summary>
        /// One buffer shared by all callers of this static class.
        /// </summary>
        private static byte[] _randomBytes = new byte[4];

        /// <summary>
        /// Generate a cryptographically secure random number between minValue (inclusive) and maxValue (exclusive)
        /// </summary>
        /// <param name="minValue">Minimum value (inclusive)</param>
        /// <param name="maxValue">Maximum value (exclusive)</param>
        /// <returns>Random integer between minValue and maxValue</returns>
        public static int GetRandomNumber(int minValue = 0, int maxValue = int.MaxValue)
        {
            // Equal bounds throw, since the range would be empty.
            if (minValue >= maxValue)
                throw new ArgumentException("minValue must be less than maxValue.");

            // Generate random integer
            int range = maxValue - minValue;
            int randomNumber;

            do
            {
                lock (_randomBytes)
                {
                    _rngCrypto.GetBytes(_randomBytes);
                    // The modulo below keeps results under maxValue for a positive range, so this loop
                    // normally runs once.
                    randomNumber = BitConverter.ToInt32(_randomBytes, 0) & int.MaxValue;
                }
                randomNumber = randomNumber % range + minValue;
            } while (randomNumber >= maxValue);

            return randomNumber;
        }
    }
}
