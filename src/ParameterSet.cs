// Parameters of a curve y^2 + xy = x^3 + b over GF((2^modulus)^order)

internal class ParameterSet {
   // Degree of the small field GF(2^modulus)
   public uint modulus;
   // Extension degree of the field
   public uint order;
   // Middle exponent of the reduction trinomial
   public uint generatorCount;
   // Reduction polynomial of the small field, without its top bit
   public uint multiplier;
   // Constant b of the curve equation
   public uint bitLength;
   // Selects the point count over the small field
   public uint rounds;
   // Extra cofactor
   public uint flags;

   // The curves, indexed by (int)WordConverter.CipherVariant
   public static readonly ParameterSet[] Curves = new ParameterSet[] {
      new ParameterSet(9, 7, 1, 17, 43, 48, 1),
      new ParameterSet(12, 7, 1, 83, 2049, 10, 1),
      new ParameterSet(13, 7, 1, 27, 124, 52, 1),
      new ParameterSet(15, 7, 1, 3, 977, 110, 1),
      new ParameterSet(16, 7, 1, 45, 2902, 6, 1),
      new ParameterSet(10, 11, 2, 9, 139, 34, 1),
      new ParameterSet(12, 11, 2, 83, 2083, 66, 1),
      new ParameterSet(13, 11, 2, 27, 773, 48, 1),
      new ParameterSet(14, 11, 2, 43, 146, 40, 1),
      new ParameterSet(10, 17, 3, 9, 48, 28, 1)
   };

   public ParameterSet() {
   }

   public ParameterSet(ParameterSet other) {
      modulus = other.modulus;
      order = other.order;
      generatorCount = other.generatorCount;
      multiplier = other.multiplier;
      bitLength = other.bitLength;
      rounds = other.rounds;
      flags = other.flags;
   }

   private ParameterSet(uint modulus, uint order, uint generatorCount, uint multiplier, uint bitLength, uint rounds, uint flags) {
      this.modulus = modulus;
      this.order = order;
      this.generatorCount = generatorCount;
      this.multiplier = multiplier;
      this.bitLength = bitLength;
      this.rounds = rounds;
      this.flags = flags;
   }
}
