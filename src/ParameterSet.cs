// Parameters of a curve y^2 + xy = x^3 + b over GF((2^smallFieldDegree)^extensionDegree)

internal class ParameterSet {
   // Degree of the small field GF(2^smallFieldDegree)
   public uint smallFieldDegree;
   // Extension degree of the field
   public uint extensionDegree;
   // Middle exponent of the reduction trinomial
   public uint trinomialExponent;
   // Reduction polynomial of the small field, without its top bit
   public uint smallFieldPolynomial;
   // Constant b of the curve equation
   public uint curveConstant;
   // Selects the point count over the small field
   public uint pointCountOffset;
   // Extra cofactor
   public uint extraCofactor;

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
      smallFieldDegree = other.smallFieldDegree;
      extensionDegree = other.extensionDegree;
      trinomialExponent = other.trinomialExponent;
      smallFieldPolynomial = other.smallFieldPolynomial;
      curveConstant = other.curveConstant;
      pointCountOffset = other.pointCountOffset;
      extraCofactor = other.extraCofactor;
   }

   private ParameterSet(uint smallFieldDegree, uint extensionDegree, uint trinomialExponent, uint smallFieldPolynomial, uint curveConstant, uint pointCountOffset, uint extraCofactor) {
      this.smallFieldDegree = smallFieldDegree;
      this.extensionDegree = extensionDegree;
      this.trinomialExponent = trinomialExponent;
      this.smallFieldPolynomial = smallFieldPolynomial;
      this.curveConstant = curveConstant;
      this.pointCountOffset = pointCountOffset;
      this.extraCofactor = extraCofactor;
   }
}
