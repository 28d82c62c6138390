using System;

internal class ExtensionField : GaloisFieldTables, ICloneable
{
    public uint Bits;
    public uint Rank;
    public uint Offset;
    protected uint counter;
    private uint[] rootFactor = new uint[386];
    private uint[] traceVector = new uint[386];

    protected ExtensionField(ExtensionField other)
        : base(other)
    {
        Bits = other.Bits;
        Rank = other.Rank;
        Offset = other.Offset;
        counter = other.counter;
        rootFactor = (uint[])other.rootFactor.Clone();
        traceVector = (uint[])other.traceVector.Clone();
    }

    public ExtensionField(CloneableEngine engine)
        : base(engine.smallFieldDegree, engine.smallFieldPolynomial)
    {
        Bits = engine.smallFieldDegree * engine.extensionDegree;
        Rank = engine.extensionDegree;
        Offset = engine.trinomialExponent;
        counter = 0;
        if (engine.Working == 0)
        {
            uint[] basis = new uint[386];
            for (uint index = 1; index <= Rank; index++)
            {
                basis[0] = index;
                uint bit = 1;
                uint mask = 0;
                for (uint step = 0; step < Degree; step++)
                {
                    basis[index] = bit;
                    if (EvaluateTrace(basis) != 0)
                    {
                        mask ^= bit;
                    }
                    bit *= 2;
                }
                basis[index] = 0;
                traceVector[index] = mask;
                if (mask != 0)
                {
                    traceVector[0] = index;
                }
            }
            engine.Working = FromPolynomialArray(traceVector);
        }
        else
        {
            ToPolynomialArray(engine.Working, traceVector);
        }
        if ((Bits & 1) == 0)
        {
            rootFactor[0] = 1;
            rootFactor[1] = 1;
            while ((rootFactor[1] & traceVector[1]) == 0)
            {
                rootFactor[1] *= 2;
            }
        }
    }

    public virtual uint NextCounterModulo(uint limit)
    {
        counter++;
        return counter % limit;
    }

    public uint[] AddPolynomials(uint[] left, uint[] right)
    {
        uint[] result = new uint[386];
        if (left[0] < right[0])
        {
            return AddPolynomials(right, left);
        }
        uint index = 0;
        for (; index <= right[0]; index++)
        {
            result[index] = left[index] ^ right[index];
        }
        for (; index <= left[0]; index++)
        {
            result[index] = left[index];
        }
        result[0] = left[0];
        while (result[0] != 0 && result[result[0]] == 0)
        {
            result[0]--;
        }
        return result;
    }

    public static void CopyPolynomial(uint[] source, uint[] target)
    {
        for (uint index = 0; index <= source[0]; index++)
        {
            target[index] = source[index];
        }
    }

    public static bool IsEqualPolynomial(uint[] left, uint[] right)
    {
        uint index = 0;
        while (true)
        {
            if (left[index] != right[index])
            {
                return false;
            }
            if (index == left[0])
            {
                return true;
            }
            index++;
        }
    }

    public void ScaleInPlace(uint[] poly, uint divisor)
    {
        uint logDivisor = LogTable[divisor];
        for (uint index = 1; index <= poly[0]; index++)
        {
            uint term = poly[index];
            if (term != 0)
            {
                term = LogTable[term] + MaxIndex - logDivisor;
                if (term >= Size - 1)
                {
                    term -= MaxIndex;
                }
                poly[index] = ExpTable[term];
            }
        }
    }

    public void FillFromCounter(uint[] poly)
    {
        poly[0] = Rank;
        for (uint index = 1; index <= Rank; index++)
        {
            poly[index] = NextCounterModulo(Size);
        }
        while (poly[0] != 0 && poly[poly[0]] == 0)
        {
            poly[0]--;
        }
    }

    public void ReduceModulus(uint[] poly)
    {
        for (uint index = poly[0]; index > Rank; index--)
        {
            poly[index - Rank] = poly[index - Rank] ^ poly[index];
            poly[index + Offset - Rank] = poly[index + Offset - Rank] ^ poly[index];
            poly[index] = 0;
        }
        if (poly[0] > Rank)
        {
            poly[0] = Rank;
            while (poly[0] != 0 && poly[poly[0]] == 0)
            {
                poly[0]--;
            }
        }
    }

    public uint[] MultiplyPolynomials(uint[] left, uint[] right)
    {
        uint i, j;
        uint[] result = new uint[386];
        if (left[0] == 0 || right[0] == 0)
        {
            result[0] = 0;
            return result;
        }
        result[0] = left[0] + right[0] - 1;
        for (j = 1; j <= result[0]; j++)
        {
            result[j] = 0;
        }
        uint sum;
        uint[] rightLogs = new uint[194];
        uint rightCount = right[0];
        for (i = 1; i <= rightCount; i++)
        {
            rightLogs[i] = LogTable[right[i]];
        }
        for (j = 1; j <= left[0]; j++)
        {
            uint leftLog = LogTable[left[j]];
            if (leftLog != MaxIndex)
            {
                for (i = 1; i <= rightCount; i++)
                {
                    uint rightLog = rightLogs[i];
                    if (rightLog != MaxIndex)
                    {
                        sum = leftLog + rightLog;
                        if (sum >= MaxIndex)
                        {
                            sum -= MaxIndex;
                        }
                        result[j + i - 1] ^= ExpTable[sum];
                    }
                }
            }
        }
        return result;
    }

    public uint[] Square(uint[] poly)
    {
        uint index;
        uint[] result = new uint[386];
        if (poly[0] == 0)
        {
            result[0] = 0;
            return result;
        }
        result[0] = 2 * poly[0] - 1;
        index = 1;
        while (true)
        {
            uint term = 0;
            if (poly[index] != 0)
            {
                term = 2u * LogTable[poly[index]];
                if (term >= MaxIndex)
                {
                    term -= MaxIndex;
                }
                term = ExpTable[term];
            }
            result[2 * index - 1] = term;
            if (index == poly[0])
            {
                break;
            }
            result[2 * index] = 0;
            index++;
        }
        return result;
    }

    public uint[] Invert(uint[] poly)
    {
        uint[] modulusPoly, current;
        uint log;
        uint[] inverse = new uint[386];
        uint[] partner = new uint[386];
        current = new uint[386];
        modulusPoly = new uint[386];
        inverse[0] = 1;
        inverse[1] = 1;
        partner[0] = 0;
        modulusPoly[0] = Rank + 1;
        CopyPolynomial(poly, current);
        uint shift, factor;
        for (uint index = 2; index <= Rank; index++)
        {
            modulusPoly[index] = 0;
        }
        modulusPoly[1] = 1;
        modulusPoly[Offset + 1] = 1;
        modulusPoly[Rank + 1] = 1;
        while (true)
        {
            if (current[0] == 1)
            {
                ScaleInPlace(inverse, current[1]);
                return inverse;
            }
            if (current[0] < modulusPoly[0])
            {
                do
                {
                    shift = modulusPoly[0] - current[0];
                    log = (uint)(LogTable[modulusPoly[modulusPoly[0]]] - LogTable[current[current[0]]] + MaxIndex);
                    if (log >= MaxIndex)
                    {
                        log -= MaxIndex;
                    }
                    factor = ExpTable[log];
                    AddScaledTerm(modulusPoly, factor, shift, current);
                    AddScaledTerm(partner, factor, shift, inverse);
                    if (modulusPoly[0] == 1)
                    {
                        ScaleInPlace(partner, modulusPoly[1]);
                        CopyPolynomial(partner, inverse);
                        return inverse;
                    }
                } while (modulusPoly[0] >= current[0]);
            }
            shift = current[0] - modulusPoly[0];
            log = (uint)(LogTable[current[current[0]]] - LogTable[modulusPoly[modulusPoly[0]]] + MaxIndex);
            if (log >= MaxIndex)
            {
                log -= MaxIndex;
            }
            factor = ExpTable[log];
            AddScaledTerm(current, factor, shift, modulusPoly);
            AddScaledTerm(inverse, factor, shift, partner);
        }
    }

    public int ComputeParity(uint[] poly)
    {
        uint accumulator = 0;
        uint limit = poly[0];
        if (limit > traceVector[0])
        {
            limit = traceVector[0];
        }
        uint index;
        for (index = 1; index <= limit; index++)
        {
            accumulator ^= poly[index] & traceVector[index];
        }
        uint parity = 0;
        for (; accumulator != 0; accumulator >>= 1)
        {
            parity ^= accumulator & 1;
        }
        return (int)parity;
    }

    public int EvaluateTrace(uint[] poly)
    {
        uint[] sum = new uint[386];
        uint[] squared = new uint[386];
        CopyPolynomial(poly, sum);
        for (uint index = 1; index < Bits; index++)
        {
            squared = Square(sum);
            ReduceModulus(squared);
            sum = AddPolynomials(squared, poly);
        }
        if (sum[0] == 0)
        {
            return 0;
        }
        return 1;
    }

    public uint[] ComputeRoot(uint[] poly)
    {
        uint[] temp;
        uint[] result = new uint[386];
        temp = new uint[386];
        uint[] squared = new uint[386];
        uint[] power;
        if ((Bits & 1) == 1)
        {
            CopyPolynomial(poly, result);
            for (uint index = 0; index < Bits / 2; index++)
            {
                temp = Square(result);
                ReduceModulus(temp);
                squared = Square(temp);
                ReduceModulus(squared);
                result = AddPolynomials(squared, poly);
            }
        }
        else
        {
            power = new uint[386];
            result[0] = 0;
            CopyPolynomial(poly, power);
            for (uint index = 1; index < Bits; index++)
            {
                temp = Square(power);
                ReduceModulus(temp);
                squared = MultiplyPolynomials(rootFactor, temp);
                temp = Square(result);
                result = AddPolynomials(temp, squared);
                ReduceModulus(result);
                temp = Square(power);
                ReduceModulus(temp);
                power = AddPolynomials(temp, poly);
            }
        }
        return result;
    }

    public void SquareRepeatedly(uint[] poly, uint[] target)
    {
        uint remaining = Bits - 1;
        uint[] squared = new uint[386];
        CopyPolynomial(poly, target);
        while (remaining-- != 0)
        {
            squared = Square(target);
            ReduceModulus(squared);
            CopyPolynomial(squared, target);
        }
    }

    public void AddScaledTerm(uint[] target, uint factor, uint shift, uint[] source)
    {
        uint logFactor = LogTable[factor];
        for (uint index = 1; index <= source[0]; index++)
        {
            while (target[0] < shift + index)
            {
                target[0]++;
                target[target[0]] = 0;
            }
            uint term = source[index];
            if (term != 0)
            {
                term = LogTable[term] + logFactor;
                if (term >= MaxIndex)
                {
                    term -= MaxIndex;
                }
                target[index + shift] ^= ExpTable[term];
            }
        }
        while (target[0] != 0 && target[target[0]] == 0)
        {
            target[0]--;
        }
    }

    public void ToPolynomialArray(BigNumber value, uint[] target)
    {
        BigNumber rest = value;
        uint count = 0;
        while (rest != 0)
        {
            count++;
            target[count] = (uint)(rest & MaxIndex);
            rest >>= (int)Degree;
        }
        target[0] = count;
    }

    public BigNumber FromPolynomialArray(uint[] poly)
    {
        BigNumber result = 0;
        for (uint index = poly[0]; index != 0; index--)
        {
            result = (result << (int)Degree) + poly[index];
        }
        return result;
    }

    public object Clone()
    {
        return new ExtensionField(this);
    }
}
