namespace DALTEDOR.Desktop.PrivateMessenger.ViewModel {
    /// <summary>
    /// Contents of a key-distribution message.
    /// </summary>
    internal sealed class KeyDistributionMessage {
        private string _adminIV;

        public string KeyMasterPublicKey { get; set; }

        public string KEKIV { get; set; }

        public string AdminKey { get; set; }

        public string DataKey { get; set; }

        public string GetAdminIV() {
            return _adminIV;
        }

        public void SetAdminIV(string value) {
            _adminIV = value;
        }
    }
}
