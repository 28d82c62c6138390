using System;

internal sealed class BigPolynomial : ICloneable {
   public ExtensionField ring;

   public uint[] coefficients = new uint[3*128+2];

   // Deep copy constructor
   protected BigPolynomial(BigPolynomial s) {
      ring = (ExtensionField)s.ring.Clone();
      coefficients = (uint[])s.coefficients.Clone();
   }

   // Template constructor
   public BigPolynomial() {
      coefficients[0] = 0;
   }

   // Template constructor
   public BigPolynomial(ExtensionField s) {
      ring = s;
      coefficients[0] = 0;
   }

   // Comparison
   public override int GetHashCode() {
      return base.GetHashCode();
   }

   // Comparison
   public override bool Equals(object s) {
      return base.Equals(s);
   }

   // Comparison
   public static bool operator !=(BigPolynomial s, BigPolynomial a) {
      return !(ExtensionField.IsEqualPolynomial(s.coefficients,a.coefficients));
   }

   // Comparison
   public static bool operator ==(BigPolynomial s, BigPolynomial a) {
      return ExtensionField.IsEqualPolynomial(s.coefficients,a.coefficients);
   }

   // Comparison
   public static bool operator !=(BigPolynomial s, uint a) {
      return !((s.coefficients[0] == 0) && (a == 0)) && !((s.coefficients[0] == 1) && (s.coefficients[1] == 1) && (a == 1));
   }

   // Comparison
   public static bool operator ==(BigPolynomial s, uint a) {
      return (((s.coefficients[0] == 0) && (a == 0)) || ((s.coefficients[0] == 1) && (s.coefficients[1] == 1) && (a == 1)));
   }

   // Addition
   public static BigPolynomial operator +(BigPolynomial s, BigPolynomial a) {
      BigPolynomial b = new BigPolynomial(s.ring);
      b.coefficients = s.ring.AddPolynomials(a.coefficients,s.coefficients);
      return b;
   }

   // Multiplication
   public static BigPolynomial operator *(BigPolynomial s, BigPolynomial a) {
      BigPolynomial b = new BigPolynomial(s.ring);
      b.coefficients = s.ring.MultiplyPolynomials(a.coefficients,s.coefficients);
      s.ring.ReduceModulus(b.coefficients);
      return b;
   }

   // Division
   public static BigPolynomial operator /(BigPolynomial s, BigPolynomial a) {
      BigPolynomial b = new BigPolynomial(a.ring);
      uint[] c = new uint[3*128+2];
      c = a.ring.Invert(a.coefficients);
      b.coefficients = a.ring.MultiplyPolynomials(s.coefficients,c);
      a.ring.ReduceModulus(b.coefficients);
      return b;
   }

   public static BigPolynomial Square(BigPolynomial s) {
      BigPolynomial a = new BigPolynomial(s.ring);
      s.ring.SquareRepeatedly(s.coefficients,a.coefficients);
      return a;
   }

   // Deep copy
   public object Clone() {
      return new BigPolynomial(this);
   }
}
