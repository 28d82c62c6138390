using System;
using System.Security.Cryptography;

// Signature scheme on one of the curves of ParameterSet.Curves

internal sealed class ParameterizedCipher {
   // The curve with its base point and group order
   private EllipticCurve curve;

   public ParameterizedCipher(int variant) {
      curve = new EllipticCurve(new CloneableEngine(ParameterSet.Curves[variant]));
   }

   // Random private scalar in [2, order-2]
   public BigNumber GenerateRandomValue() {
      uint[] words = new uint[(curve.GroupOrder.GetBitLength() + 31u) / 32u + 2u];
      byte[] bytes = RandomNumberGenerator.GetBytes(words.Length * 4);
      Buffer.BlockCopy(bytes, 0, words, 0, bytes.Length);
      BigNumber value = new BigNumber();
      value.SetWords(words, (uint)words.Length);
      return value % (curve.GroupOrder - (BigNumber)3u) + (BigNumber)2u;
   }

   // Public key of a private scalar
   public BigNumber ComputePublicKey(BigNumber privateKey) {
      return EllipticCurve.EncodePoint(privateKey * curve.BasePoint);
   }

   // ECDSA-style check: r = signature.Encoder, s = signature.Decoder
   public bool VerifyWithPrecomputed(BigNumber message, EnginePair signature, BigNumber publicKey, Func<BigNumber, BigNumber, BigNumber> hash) {
      BigNumber order = curve.GroupOrder;
      if (signature.Decoder % order == (BigNumber)0u) {
         return false;
      }
      BigNumber inverse = BigNumber.ModPow(signature.Decoder, order - (BigNumber)2u, order);
      BigNumber u1 = hash(message, order) * inverse % order;
      BigNumber u2 = signature.Encoder * inverse % order;
      FieldElement point = u1 * curve.BasePoint + u2 * curve.DecodePoint(publicKey);
      return EllipticCurve.ExtractCoordinate(point) % order == signature.Encoder;
   }

   // Short Schnorr-style check: r = signature.Encoder, s = signature.Decoder
   public bool VerifySignature(BigNumber message, EnginePair signature, BigNumber publicKey, Func<BigNumber, BigNumber, BigNumber> hash, uint hashBits) {
      FieldElement point = signature.Decoder * curve.BasePoint - signature.Encoder * curve.DecodePoint(publicKey);
      return hash(message + EllipticCurve.ExtractCoordinate(point), BigNumber.PowerOfTwo(hashBits) - (BigNumber)1u) == signature.Encoder;
   }
}
