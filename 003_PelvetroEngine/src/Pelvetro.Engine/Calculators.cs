namespace Pelvetro.Engine;

public static class Calculators
{
    private static readonly PrimeList PrimeCalculator = new PrimeList(10000000);

    /// <summary>
    /// Returns 1.0 for any number below 2, negatives included. Example: Factorial(5) = 120.0. A
    /// double result overflows to infinity instead of wrapping.
    /// </summary>
    public static double Factorial(int number)
    {
        var value = 1.0;
        for (var n = number; n > 1; n--)
        {
            value = value * n;
        }

        return value;
    }

    public static int GreatestCommonDivisor(int a, int b)
    {
        // This is Euclid's algorithm.
        // Repeatedly replace the larger number by its remainder modulo the smaller one
        // until one of them reaches zero; the other one is then the GCD.
        a = Math.Abs(a);
        // Math.Abs throws OverflowException for int.MinValue.
        b = Math.Abs(b);
        while (a != 0 && b != 0)
        {
            if (a > b)
            {
                a %= b;
            }
            else
            {
                b %= a;
            }
        }

        // Whichever is still non-zero is the answer
        if (a != 0)
        {
            return a;
        }

        // Both inputs zero gives 0.
        return b;
    }

    /// <summary>
    /// Largest r whose power-th power divides value, built from prime exponents. Example: power 2
    /// and value 72 = 2^3 * 3^2 give 2 * 3 = 6, and 36 divides 72. Power 0 or below, or value below
    /// 2, gives 1.
    /// </summary>
    public static int GreatestPowerFactor(int power, int value)
    {
        int returnValue = 1;
        for (int index = 0; index < PrimeCalculator.Primes.Count; index++)
        {
            int prime = PrimeCalculator.Primes[index];
            // value shrinks as factors are divided out, so this stops once the remaining cofactor
            // is below the next prime.
            if (prime > value)
            {
                return returnValue;
            }

            int primeFactor = 1;
            int divideValue = value / prime;
            while (divideValue * prime == value)
            {
                value = divideValue;
                // Each full group of power equal factors adds one copy of the prime. Leftover
                // factors are dropped.
                if (primeFactor == power)
                {
                    returnValue *= prime;
                    primeFactor = 1;
                }
                else
                {
                    primeFactor++;
                }

                divideValue = value / prime;
            }
        }

        return returnValue;
    }
}
