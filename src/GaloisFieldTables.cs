using System;

internal class GaloisFieldTables : ICloneable {
   public ushort[] ExpTable;
   public ushort[] LogTable;
   public uint Degree;
   public uint Size;
   public uint MaxIndex;

   public GaloisFieldTables(uint degree, uint polynomial) {
      Degree = degree;
      Size = (uint)(1<<((int)degree));
      MaxIndex = (uint)((1<<((int)degree))-1);

      LogTable = new ushort[(1<<((int)degree))];
      ExpTable = new ushort[(1<<((int)degree))];

      polynomial |= Size;

      uint b = 1;

      for (uint j = 0; j<MaxIndex; j++) {
         LogTable[b] = (ushort)j;
         ExpTable[j] = (ushort)b;

         b *= 2;
         if ((b&Size) != 0) {
            b ^= polynomial;
         }
      }
      LogTable[0] = (ushort)(MaxIndex);
   }

   // Deep copy constructor
   protected GaloisFieldTables(GaloisFieldTables s) {
      ExpTable = (ushort[])s.ExpTable.Clone();
      LogTable = (ushort[])s.LogTable.Clone();

      Degree = s.Degree;
      Size = s.Size;
      MaxIndex = s.MaxIndex;
   }

   ~GaloisFieldTables() {
   }

   public uint[] ComputeDistribution() {
      uint p, q, r, s;
      uint[] scnts = new uint[Size];

      for (s = 1; s<Size; s++) {
         scnts[s] = 2;
      }
      for (p = 1; p<Size; p++) {
         uint l;
         uint x = LogTable[p];
         l = ExpTable[(3*x)%MaxIndex];

         scnts[l] += 2;

         for (q = 1; q<p; q++) {
            r = (uint)LogTable[q]+(uint)LogTable[p ^ q];
            if (r >= MaxIndex) {
               r -= MaxIndex;
            }
            s = l ^ ExpTable[r];
            scnts[s] += 1;
         }
         for (q = p+1; q<Size; q++) {
            r = (uint)LogTable[q]+(uint)LogTable[p ^ q];
            if (r >= MaxIndex) {
               r -= MaxIndex;
            }
            s = l ^ ExpTable[r];
            scnts[s] += 1;
         }
      }
      return scnts;
   }

   // Deep copy of current instance
   public object Clone() {
      return new GaloisFieldTables(this);
   }
}
