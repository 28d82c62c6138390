using System;
using System.Collections;

namespace DALTEDOR.Desktop.PrivateMessenger.ViewModel {
    public sealed class ConnectionNameComparer : IComparer {
        public int Compare(object x, object y) {
            return string.Compare(Convert.ToString(x), Convert.ToString(y), StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
