namespace DALTEDOR.Desktop.PrivateMessenger.ViewModel
{
    /// <summary>
    /// The two data keys and the key-encryption IV made on the first run.
    /// </summary>
    internal sealed class KeyMaterial
    {
        public byte[] KEKIV = new byte[16];

        private byte[] _dataKey1 = new byte[32];

        private byte[] _dataKey2 = new byte[32];

        public byte[] GetDataKey1()
        {
            return _dataKey1;
        }

        public void SetDataKey1(byte[] value)
        {
            _dataKey1 = value;
        }

        public byte[] GetDataKey2()
        {
            return _dataKey2;
        }

        public void SetDataKey2(byte[] value)
        {
            _dataKey2 = value;
        }
    }
}
