namespace DALTEDOR.Desktop.PrivateMessenger.ViewModel {
    /// <summary>
    /// Contents of a key-distribution message.
    /// </summary>
    internal sealed class CryptoKeys2 {
        private string _extraValue;

        public string KeyMasterPublicKey { get; set; }

        public string KEKIV { get; set; }

        public string AdminKey { get; set; }

        public string DataKey { get; set; }

        public string GetExtraValue() {
            return _extraValue;
        }

        public void SetExtraValue(string value) {
            _extraValue = value;
        }
    }
}
