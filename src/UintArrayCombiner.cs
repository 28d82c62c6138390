/// <summary>
/// Delegate taking two uint arrays with explicit lengths, returning one uint.
/// </summary>
internal delegate uint UintArrayCombiner(uint[] left, uint leftLength, uint[] right, uint rightLength);
