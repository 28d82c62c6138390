using System;

// Elliptic curve over a binary field

internal class EllipticCurve: ExtensionField, ICloneable {
   // Members

   // A point on the curve
   public FieldElement BasePoint;
   // The order computed for the curve
   public BigNumber GroupOrder;
   // The constant term of the curve equation
   private BigPolynomial curveConstant = new BigPolynomial();

   // Constructors

   // Deep copy constructor
   protected EllipticCurve(EllipticCurve s):base(s) {
      if (s.BasePoint != null) {
         BasePoint = (FieldElement)s.BasePoint.Clone();
      }
      GroupOrder = (BigNumber)s.GroupOrder.Clone();
      curveConstant = (BigPolynomial)s.curveConstant.Clone();
   }

   public EllipticCurve(CloneableEngine s):base(s) {
      BigNumber alphaE;

      curveConstant.ring = this;
      curveConstant.coefficients[0] = 1;
      curveConstant.coefficients[1] = s.curveConstant;

      uint psiE;
      BigNumber p;
      uint traceBound = 1u<<((int)((s.smallFieldDegree+1u)/2u));
      uint kappaE = Size-2u*traceBound;
      psiE = kappaE + 2u*s.pointCountOffset;
      p = (BigNumber)(psiE*s.extraCofactor);

      GroupOrder = s.Backup;
      if (GroupOrder == (BigNumber)0u) {
         alphaE = BigNumber.PowerOfTwo(Degree);
         GroupOrder = BigNumber.PowerOfTwo(Bits)+(BigNumber)1u-ComputeSequence(alphaE-(BigNumber)(psiE-1u),alphaE,Rank);
         GroupOrder /= p;
         s.Backup = GroupOrder;
      }

      if (s.Scratch == (BigNumber)0u) {
         counter = 0;
         for (;;) {
            BasePoint = p*GeneratePoint();
            if (BasePoint.LowerPart.coefficients[0]+BasePoint.UpperPart.coefficients[0] != 0) {
               break;
            }
         }

         s.Scratch = EncodePoint(BasePoint);
      } else {
         BasePoint = DecodePoint(s.Scratch);
      }
   }

   // Methods

   // Generate a point on the curve from counter-filled x-coordinates
   public FieldElement GeneratePoint() {
      FieldElement a = new FieldElement(this);

      for (;;) {
         FillFromCounter(a.LowerPart.coefficients);
         if (LiftPoint(a) == 1) {
            return a;
         }
      }
   }

   // Convert a point on the curve to an integer
   public static BigNumber EncodePoint(FieldElement s) {
      BigNumber v;

      if (s.LowerPart.coefficients[0] != 0) {
         v = ExtractCoordinate(s);

         v = v*(BigNumber)2u+(BigNumber)GetLowBit(s.UpperPart/s.LowerPart);
      } else if (s.UpperPart.coefficients[0] != 0) {
         v = (BigNumber)1u;
      } else {
         v = (BigNumber)0u;
      }
      return v;
   }

   // Convert an integer to a point on the curve
   public FieldElement DecodePoint(BigNumber s) {
      BigNumber n = s;

      // Conversion in reverse order
      uint lsb = (uint)(n&(BigNumber)1u);
      FieldElement a = new FieldElement(this);

      n >>= 1;
      ToPolynomialArray(n,a.LowerPart.coefficients);

      if ((a.LowerPart.coefficients[0] != 0) || (lsb != 0)) {
         LiftPointWithBit(a,lsb);
      } else {
         a.UpperPart = a.LowerPart;
      }
      return a;
   }

   // Convert the x-coordinate of a point on the curve to an integer
   public static BigNumber ExtractCoordinate(FieldElement s) {
      return s.Field.FromPolynomialArray(s.LowerPart.coefficients);
   }

   // Optimized addition of two points on the curve
   public FieldElement AddPoints(FieldElement s, FieldElement a) {
      FieldElement b = new FieldElement(s.Field);

      if ((s.LowerPart.coefficients[0]+s.UpperPart.coefficients[0]) == 0) {
         // s is point at infinity
         b = a;
         return b;
      }
      if ((a.LowerPart.coefficients[0]+a.UpperPart.coefficients[0]) == 0) {
         // a is point at infinity
         b = s;
         return b;
      }

      uint[] rr = new uint[3*128+2];
      uint[] alpha = new uint[3*128+2];
      uint[] beta = new uint[3*128+2];
      uint[] gamma = new uint[3*128+2];

      rr = AddPolynomials(s.LowerPart.coefficients,a.LowerPart.coefficients);

      if (rr[0] == 0) {
         // x-coordinates are equal
         if (ExtensionField.IsEqualPolynomial(s.UpperPart.coefficients,a.UpperPart.coefficients)) {
            rr = Invert(s.LowerPart.coefficients);
            beta = MultiplyPolynomials(rr,s.UpperPart.coefficients);
            ReduceModulus(beta);

            gamma = AddPolynomials(beta,s.LowerPart.coefficients);
            rr = Square(gamma);
            ReduceModulus(rr);

            b.LowerPart.coefficients = AddPolynomials(rr,gamma);

            rr = Square(s.LowerPart.coefficients);
            beta = MultiplyPolynomials(gamma,b.LowerPart.coefficients);
            alpha = AddPolynomials(rr,beta);
            ReduceModulus(alpha);

            b.UpperPart.coefficients = AddPolynomials(alpha,b.LowerPart.coefficients);
         } else {
            // result is point at infinity
            b.LowerPart.coefficients[0] = 0;
            b.UpperPart.coefficients[0] = 0;
         }
      } else {
         // ordinary addition
         beta = Invert(rr);
         rr = AddPolynomials(s.UpperPart.coefficients,a.UpperPart.coefficients);
         gamma = MultiplyPolynomials(rr,beta);
         ReduceModulus(gamma);

         rr = Square(gamma);
         ReduceModulus(rr);

         beta = AddPolynomials(rr,gamma);
         rr = AddPolynomials(beta,s.LowerPart.coefficients);
         b.LowerPart.coefficients = AddPolynomials(rr,a.LowerPart.coefficients);

         rr = AddPolynomials(s.LowerPart.coefficients,b.LowerPart.coefficients);
         beta = MultiplyPolynomials(gamma,rr);
         ReduceModulus(beta);

         rr = AddPolynomials(beta,b.LowerPart.coefficients);
         b.UpperPart.coefficients = AddPolynomials(rr,s.UpperPart.coefficients);
      }
      return b;
   }

   // Optimized subtraction of two points on the curve
   public FieldElement AddNegatedPoint(FieldElement s, FieldElement a) {
      FieldElement b = new FieldElement(this);

      ExtensionField.CopyPolynomial(a.LowerPart.coefficients,b.LowerPart.coefficients);
      b.UpperPart.coefficients = AddPolynomials(a.LowerPart.coefficients,a.UpperPart.coefficients);
      return AddPoints(s,b);
   }

   // Optimized multiplication of a point on the curve by an integer
   public static FieldElement MultiplyPoint(FieldElement s, BigNumber a) {
      int p, q;

      FieldElement b = new FieldElement(s.Field);
      FieldElement aa = s;
      uint lsb;
      BigNumber d = a*(BigNumber)3u;

      b.LowerPart.coefficients[0] = 0;
      b.UpperPart.coefficients[0] = 0;
      if (d.GetBitLength() == 0) {
         return b;
      }

      aa = (FieldElement)s.Clone();

      lsb = 1;
      for (;;) {
         p = d.GetBit(lsb);
         q = a.GetBit(lsb);

         if ((p == 1) && (q == 0)) {
            b = b+aa;
         }
         if ((p == 0) && (q == 1)) {
            b = b-aa;
         }
         if (lsb == d.GetBitLength()-1) {
            break;
         }
         lsb++;
         aa = aa+aa;
      }
      return b;
   }

   // Compute the y-coordinate of a point from its x-coordinate
   private int LiftPoint(FieldElement s) {
      return LiftPointWithBit(s,0);
   }

   // Compute the y-coordinate of a point from its x-coordinate with lsb selection
   private int LiftPointWithBit(FieldElement s, uint a) {
      if (s.LowerPart.coefficients[0] == 0) {
         // Special case
         SquareRepeatedly(curveConstant.coefficients,s.UpperPart.coefficients);
      } else {
         BigPolynomial Beta;
         BigPolynomial Alpha;
         Alpha = s.LowerPart;
         Beta = (SquareElement(s.LowerPart)*s.LowerPart)+curveConstant;
         s.UpperPart.coefficients[0] = 0;
         if (Beta.coefficients[0] != 0) {
            BigPolynomial r = new BigPolynomial(this);
            BigPolynomial rho = Beta/SquareElement(Alpha);

            if (ComputeParity(rho.coefficients) != 0) {
               return 0;
            }
            r.coefficients = ComputeRoot(rho.coefficients);

            if (GetLowBit(r) != a) {
               r.coefficients[1] ^= 1;
            }
            s.UpperPart = Alpha*r;
         }
      }
      return 1;
   }

   // Necessary test for order of a point on this elliptic curve
   public static int TestOrder(uint s, BigNumber APrimeNum, BigNumber modulus) {
      BigNumber d = (BigNumber)1u;

      for (uint expParam = 1; expParam < s; expParam++) {
         d = (d*APrimeNum)%modulus;
         if (d == (BigNumber)1u) {
            return 0;
         }
      }
      return 1;
   }

   // Second-order linear recurrence
   public static BigNumber ComputeSequence(BigNumber s, BigNumber a, uint ba) {
      BigNumber tmp = (BigNumber)2u;
      BigNumber v = (BigNumber)(s.Clone());

      while (ba > 1) {
         BigNumber w = s*v-a*tmp;
         tmp = v;
         v = w;
         ba--;
      }
      return v;
   }

   // Get the lowest bit of an element
   private static uint GetLowBit(BigPolynomial s) {
      if (s.coefficients[0] == 0) {
         return 0;
      } else {
         return s.coefficients[1]&1;
      }
   }

   // Square an element and reduce it
   private static BigPolynomial SquareElement(BigPolynomial s) {
      BigPolynomial a = new BigPolynomial(s.ring);
      a.coefficients = s.ring.Square(s.coefficients);
      s.ring.ReduceModulus(a.coefficients);
      return a;
   }

    public object Clone() {
        return (new EllipticCurve(this));
    }
}
