using System.Collections.Generic;
using System.Collections;

namespace Zenlavik.Engine
{

    /// <summary>
    /// The prime list is built once by the static initializer, the first time Calculators' static
    /// data is needed.
    /// </summary>
    public static class Calculators {
        /// <summary>
        /// Calculates the factorial of the number passed in.
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static double Factorial(int number) {
            // Returns 1 for 0, 1 and negative numbers. A double result avoids int overflow; 171!
            // is beyond double range and gives Infinity.
            double value = 1.0;
            for (int i = number; i > 1; i--)
                value *= i;

            return value;
        }

        /// <summary>
        /// Calculates the greatest common divisor for arguments a, and b.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static int GreatestCommonDivisor(int a, int b) {
            // Signs are dropped, so the result is never negative; Math.Abs(int.MinValue) throws
            // OverflowException.
            a = System.Math.Abs(a);
            b = System.Math.Abs(b);
            while (a != 0 && b != 0) {
                if (a > b)
                    a %= b;
                else
                    b %= a;
            }

            // gcd(12, 18): 18 % 12 = 6, then 12 % 6 = 0, result 6. gcd(0, b) is |b| and gcd(0, 0)
            // is 0.
            return a == 0 ? b : a;
        }

        /// <summary>
        /// Calculates and returns the value whose power is equal to the parameter 'value'.
        /// </summary>
        /// <param name="power">The power testing for.</param>
        /// <param name="value">The value we are testing.</param>
        /// <returns></returns>
        public static int GreatestPowerFactor(int power, int value) {
            // Divides each prime fully out of value, and each full group of power copies of a
            // prime contributes that prime once. For power 2 and value 72 = 2^3 * 3^2 the result
            // is 2 * 3 = 6, and 6^2 divides 72.
            int primeFactor = 1;

            for (int i = 0; i < PrimeCalculator.Primes.Count; i++) {
                int divisor = PrimeCalculator.Primes[i];
                // value shrinks as factors are removed, so the scan stops at the first prime above
                // what is left.
                if (divisor > value)
                    return primeFactor;
                int currPower = 1;

                for (int quotient = value / divisor; quotient * divisor == value; quotient = value / divisor) {
                    value = quotient;

                    // currPower counts copies within the current group and restarts at 1 after
                    // each full group.
                    if (currPower == power) {
                        primeFactor *= divisor;
                        currPower = 1;
                    }
                    else
                        ++currPower;
                }
            }
            return primeFactor;
        }
        
        /// <summary>
        /// Contains a list of all of the prime numbers.
        /// </summary>
        private static readonly PrimeList PrimeCalculator = new PrimeList(10000000);
    }

    public class PrimeList {
        /// <summary>
        /// Generates primes up to a specified bound.
        /// </summary>
        /// <param name="bound"></param>
        public PrimeList(int bound) {
            // With the Add(2) in CalculatePrimes the list begins 2, 2, 3, 5, so the odd primes
            // start at index 2.
            Primes = new List<int> { 2 };
            CalculatePrimes(bound);
        }

        /// <summary>
        /// Calculate all of the prime numbers for this structure, up to the bounds passed in.
        /// </summary>
        /// <param name="bound"></param>
        public void CalculatePrimes(int bound) {
            Primes.Add(2); // index offset
            int offset = 3;

            // The algorithm below handles odd numbers only.
            // Composite is a bit array that marks the composite number, or false otherwise.
            var composite = new BitArray((bound - 1) >> 1);
            var sqrt = (int)System.Math.Sqrt(bound);
            // Only odd numbers up to the square root need to sieve; for bound 25, sqrt is 5 and
            // bits 0 and 1 (3 and 5) are sieved.
            int sqrtBits = (sqrt - 1) >> 1;

            for (int i = 0; i < sqrtBits; ++i) {
                if (!composite[i]) {
                    int currentNumber = 2 * i + offset;
                    Primes.Add(currentNumber);
                    // Bit index of currentNumber squared, where crossing out starts: for 3 it is
                    // (9 - 2) >> 1 = 3, which is 9.
                    int currentSquare = (currentNumber * currentNumber - 2) >> 1;

                    while (currentSquare < composite.Count) {
                        composite[currentSquare] = true;
                        // One step in bits is 2 * currentNumber in value, so even multiples are
                        // skipped.
                        currentSquare += currentNumber;
                    }
                }
            }

            // Bits left unmarked past the sieving range are primes, appended in ascending order
            // after the sieving primes.
            for (int i = sqrtBits; i < composite.Count; i++) {
                if (!composite[i])
                    Primes.Add(2 * i + offset);
            }
        }

        /// <summary>
        /// Contains the list of primes
        /// </summary>
        public List<int> Primes;
    }
}
