/*
 * Fills Primes in ascending order with 2 followed by the odd primes up to bound, using a sieve
 * over odd numbers only.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
    public class PrimeList
    {
        public List<int> Primes;

        public PrimeList(int bound)
        {
            Primes = new List<int>();
            CalculatePrimes(bound);
        }

        public void CalculatePrimes(int bound)
        {
            Primes.Add(2);
            int offset = 3;

            // Index i stands for the odd number 2i + 3, so bound 10 gives slots for 3, 5, 7 and 9.
            BitArray composite = new BitArray((bound - 1) >> 1);
            // Subtraction binds before >>, so bound 10 gives n = (3 − 1) >> 1 = 1 and only 3
            // sieves.
            int n = (int)Math.Sqrt(bound) - 1 >> 1;
            for (int i = 0; i < n; i++)
            {
                if (!composite[i])
                {
                    int v = 2 * i + offset;
                    Primes.Add(v);

                    // Marking starts at index (v² − 3) / 2, which is v², and each step of v slots
                    // is 2v in value. For v = 3 this marks 9, 15, 21 and so on.
                    int f = (v * v - 2) >> 1;
                    while (f < composite.Count)
                    {
                        composite[f] = true;
                        f += v;
                    }
                }
            }

            for (int i = n; i < composite.Count; i++)
            {
                if (!composite[i])
                {
                    Primes.Add(2 * i + offset);
                }
            }
        }
    }
}
