// Stand-in for Windows WMI (System.Management) on machines without Windows: the instances a query returns.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        internal List<ManagementObject> _objects = new List<ManagementObject>();

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}
