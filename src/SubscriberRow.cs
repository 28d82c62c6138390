using System;

internal sealed class SubscriberRow<T0, T1, T2, T3, T4, T5, T6, T7, T8> {
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   private readonly T0 item0;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   private readonly T1 item1;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   private readonly T2 item2;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   private readonly T3 item3;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   private readonly T4 item4;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   private readonly T5 item5;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   private readonly T6 item6;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   private readonly T7 item7;
   [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
   private readonly T8 item8;

   [System.Diagnostics.DebuggerHidden]
      public SubscriberRow(T0 value0, T1 value1, T2 value2, T3 value3, T4 value4, T5 value5, T6 value6, T7 value7, T8 value8) {
      this.item0 = value0;
      this.item1 = value1;
      this.item2 = value2;
      this.item3 = value3;
      this.item4 = value4;
      this.item5 = value5;
      this.item6 = value6;
      this.item7 = value7;
      this.item8 = value8;
   }


   public T0 NickName {
      get { return this.item0; }
   }

   public T1 GetItem1() {
      return this.item1;
   }
	
   

   public T2 GetItem2() {
      return this.item2;
   }
	
   

   public T3 GetItem3() {
      return this.item3;
   }
	
   

   public T4 GetItem4() {
      return this.item4;
   }
	
   

   public T5 GetItem5() {
      return this.item5;
   }
	
   

   public T6 GetItem6() {
      return this.item6;
   }
	
   

   public T7 GetItem7() {
      return this.item7;
   }
	
   

   public T8 GetItem8() {
      return this.item8;
   }
	

   [System.Diagnostics.DebuggerHidden]
   public override string ToString() {
      System.Text.StringBuilder sb = new System.Text.StringBuilder(EncryptedStrings.GetString(844929906));
      
      sb.Append(this.item0);
      sb.Append(EncryptedStrings.GetString(844929902));
      sb.Append(this.item1);
      

      sb.Append(EncryptedStrings.GetString(844929576));
      sb.Append(this.item2);
      

      sb.Append(EncryptedStrings.GetString(844929550));
      sb.Append(this.item3);
      

      sb.Append(EncryptedStrings.GetString(844929645));
      sb.Append(this.item4);
      

      sb.Append(EncryptedStrings.GetString(844929603));
      sb.Append(this.item5);
      

      sb.Append(EncryptedStrings.GetString(844929702));
      sb.Append(this.item6);
      

      sb.Append(EncryptedStrings.GetString(844929682));
      sb.Append(this.item7);
      

      sb.Append(EncryptedStrings.GetString(844929679));
      sb.Append(this.item8);
      
      sb.Append(EncryptedStrings.GetString(844929761));
      return sb.ToString();
   }

   [System.Diagnostics.DebuggerHidden]
   public override bool Equals(object obj) {
      SubscriberRow<T0, T1, T2, T3, T4, T5, T6, T7, T8> other = obj as SubscriberRow<T0, T1, T2, T3, T4, T5, T6, T7, T8>;
      return
      other != null &&
      System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.item0, other.item0) &&
      System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.item1, other.item1) &&
      System.Collections.Generic.EqualityComparer<T2>.Default.Equals(this.item2, other.item2) &&
      System.Collections.Generic.EqualityComparer<T3>.Default.Equals(this.item3, other.item3) &&
      System.Collections.Generic.EqualityComparer<T4>.Default.Equals(this.item4, other.item4) &&
      System.Collections.Generic.EqualityComparer<T5>.Default.Equals(this.item5, other.item5) &&
      System.Collections.Generic.EqualityComparer<T6>.Default.Equals(this.item6, other.item6) &&
      System.Collections.Generic.EqualityComparer<T7>.Default.Equals(this.item7, other.item7) &&
      System.Collections.Generic.EqualityComparer<T8>.Default.Equals(this.item8, other.item8);

   }

   [System.Diagnostics.DebuggerHidden]
   public override int GetHashCode() {
      int hash = 1902800296;

      hash = -1521134295*hash + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.item0);
      hash = -1521134295*hash + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.item1);
      hash = -1521134295*hash + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(this.item2);
      hash = -1521134295*hash + System.Collections.Generic.EqualityComparer<T3>.Default.GetHashCode(this.item3);
      hash = -1521134295*hash + System.Collections.Generic.EqualityComparer<T4>.Default.GetHashCode(this.item4);
      hash = -1521134295*hash + System.Collections.Generic.EqualityComparer<T5>.Default.GetHashCode(this.item5);
      hash = -1521134295*hash + System.Collections.Generic.EqualityComparer<T6>.Default.GetHashCode(this.item6);
      hash = -1521134295*hash + System.Collections.Generic.EqualityComparer<T7>.Default.GetHashCode(this.item7);
      hash = -1521134295*hash + System.Collections.Generic.EqualityComparer<T8>.Default.GetHashCode(this.item8);
      return hash;
   
   }

}
