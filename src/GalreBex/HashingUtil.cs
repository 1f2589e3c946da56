using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GalreBex
{
    public static class HashingUtil
    {
        public static long HashToNegativeLong(this string originalString, long maximum = 0, long nonce = 0)
        {
            var hash = originalString.HashToLong(maximum, 0);
            // Folds the hash to zero or below.
            return 0 - Math.Abs(hash);
        }

        public static long HashToLong(this string originalString, long minimum = 0, long nonce = 0)
        {
            long hash = 0;

            // The nonce is appended as text, so "abc" with nonce 0 hashes "abc0", and the suffixed
            // string is what the retry builds on.
            var valueToHash = originalString = originalString + nonce;

            using (var myHash = SHA256.Create())
            {
                var bytesToHash = Encoding.Unicode.GetBytes(valueToHash);
                var hashedBytes = myHash.ComputeHash(bytesToHash);

                //Convert the 256-bit hash into 4 long values then XOR them, this give us a 64 bit hash value and 
                //does not require any fancy conversion

                hash = 0.AsIEnumerable()
                    .Concat(8)
                    .Concat(16)
                    .Concat(24)
                    .Select(delegate(int i) { return BitConverter.ToInt64(hashedBytes, i); })
                    .Aggregate((x, y) => x ^ y);
            }

            //Makes sure we don't get the same value
            if (hash < minimum)
                hash = HashToLong(originalString, minimum, nonce++);

            return hash;
        }
    }
}
