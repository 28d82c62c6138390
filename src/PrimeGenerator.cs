using System;
using System.Security.Cryptography;

internal sealed class PrimeGenerator
{
    public UInt32 PrimeCount = 0;
    public uint[] SmallPrimes;
    public PrimeGenerator()
        : this(2000)
    {
        
    }
    public PrimeGenerator(uint UIntUpperLimit)
    {
        uint i = 2;
        sbyte[] Table = new sbyte[UIntUpperLimit + 1];
        for (uint index = 0; index <= UIntUpperLimit; index++)
        {
            Table[index] = 1;
        }
        while (Table[i] == 0)
        {
            i++;
        }
        while (i < UIntUpperLimit)
        {
            PrimeCount++;
            uint candidate = i * 2;
            while (candidate < UIntUpperLimit)
            {
                Table[candidate] = 0;
                candidate += i;
            }
            i += 1;
            while (Table[i] == 0) { i++; }
        }
        SmallPrimes = new uint[PrimeCount];
        PrimeCount = 0;
        for (i = 2; i < UIntUpperLimit; i++)
        {
            if (Table[i] != 0)
            {
                SmallPrimes[PrimeCount] = i;
                PrimeCount++;
            }
        }
    }
    static Random rndgen = new Random();
    ~PrimeGenerator()
    {
    }
    public BigNumber NextProbablePrime(BigNumber minnum_prime_num)
    {
        UInt32 i, x;
        UInt32 MAX_SMALLPRIME = 1000;
        sbyte[] Table = new sbyte[MAX_SMALLPRIME];
        while (true)
        {
            for (i = 0; i < MAX_SMALLPRIME; i++)
            {
                Table[i] = 1;
            }
            for (i = 0; i < PrimeCount; i++)
            {
                uint prime = SmallPrimes[i];
                x = (UInt32)(minnum_prime_num % prime);
                if (x != 0)
                {
                    x = prime - x;
                }
                if (minnum_prime_num + x == prime) x += prime;
                while (x < MAX_SMALLPRIME)
                {
                    Table[x] = 0;
                    x += prime;
                }
            }
            for (i = 0; i < MAX_SMALLPRIME; i++)
            {
                if (Table[i] != 0)
                {
                    if (IsProbablePrime(minnum_prime_num))
                    {
                        return minnum_prime_num;
                    }
                }
                minnum_prime_num++;
            }
        }
    }
    public bool IsPrimeAfterTrialDivision(BigNumber n, BigNumber prime, BigNumber i)
    {
        prime = 1;

        for (uint index = 0; index < PrimeCount; index++)
        {
            uint k = SmallPrimes[index];
            while (n % k == 0)
            {
                if (n == k) return true;
                n /= k;
                prime *= k;
                if (n < i) return false;
            }
        }
        return IsProbablePrime(n);
    }
    private BigNumber NextSafePrime(BigNumber min_prime)
    {
        return NextSafePrime(min_prime, 0);
    }
    private BigNumber NextSafePrime(BigNumber min_prime, BigNumber max_prime)
    {
        const uint MAX_SMALLPRIME = 40000;
        UInt32 i, x;
        sbyte[] Table = new sbyte[MAX_SMALLPRIME];
        sbyte[] Table2 = new sbyte[2 * MAX_SMALLPRIME];
        while (true)
        {
            for (i = 0; i < MAX_SMALLPRIME; i++)
            {
                Table[i] = 1;
            }
            for (i = 0; i < 2 * MAX_SMALLPRIME; i++)
            {
                Table2[i] = 1;
            }
            for (i = 0; i < PrimeCount; i++)
            {
                uint prime = SmallPrimes[i];
                x = (UInt32)(min_prime % prime);
                if (x != 0)
                {
                    x = prime - x;
                }
                if (min_prime + x == prime) x += prime;
                while (x < MAX_SMALLPRIME)
                {
                    Table[x] = 0;
                    x += prime;
                }
                x = (UInt32)((min_prime * 2 + 1) % prime);
                if (x != 0)
                {
                    x = prime - x;
                }
                if (min_prime * 2 + 1 + x == prime) x += prime;
                while (x < 2 * MAX_SMALLPRIME)
                {
                    Table2[x] = 0;
                    x += prime;
                }
            }
            for (i = 0; i < MAX_SMALLPRIME; i++)
            {
                if (Table[i] != 0 && Table2[i * 2] != 0)
                {
                    if ((PassesFermatBase2(min_prime)) && (PassesFermatBase2((min_prime * 2 + 1))))
                    {
                        if (IsProbablePrime(min_prime) && IsProbablePrime((min_prime * 2 + 1)))
                        {
                            return min_prime;
                        }
                    }
                }
                min_prime++;
            }
        }
    }
    public static bool PassesFermatBase2(BigNumber n)
    {
        return BigNumber.ModPow(2, n - 1, n) == 1;
    }
    public static bool PassesFermatBases(BigNumber n)
    {
        uint[] smallPrimes = new uint[] { 2, 3, 5, 7 };
        for (uint i = 0; i < 4; i++)
        {
            if (n == smallPrimes[i]) return true;
            if (BigNumber.ModPow(smallPrimes[i], (n - 1), n) != 1) return false;
        }
        return true;
    }
    public static BigNumber RandomBelow(BigNumber UpperLimit)
    {
        BigNumber r = (BigNumber)0;
        uint radNum;
        while (r < UpperLimit)
        {
            lock (rndgen)
            {
                radNum = (UInt32)rndgen.Next(32767);
                r = (r * 32767) + radNum;
            }
        }
        return r % UpperLimit;
    }
    public static bool PassesMillerRabin(BigNumber n)
    {
        const uint TryTime = 100;

        UInt32 i, k, v2;
        BigNumber v1, exponent;
        v2 = 0;
        exponent = n - 1;
        while (exponent % 2 == 0)
        {
            v2++;
            exponent /= 2;
        }
        for (k = 1; k <= TryTime; k++)
        {
            BigNumber a = RandomBelow(n - 1) + 1;
            v1 = BigNumber.ModPow(a, exponent, n);
            if ((v1 != 1) && (v1 != n - 1))
            {
                for (i = 1; ; i++)
                {
                    if (i == v2) return false;
                    v1 = (v1 * v1) % n;
                    if (v1 == n - 1) break;
                    if (v1 == 1) return false;
                }
            }
        }
        return true;
    }

    public static bool IsProbablePrime(BigNumber n)
    {
        return PassesFermatBases(n) && PassesMillerRabin(n);
    }
}
