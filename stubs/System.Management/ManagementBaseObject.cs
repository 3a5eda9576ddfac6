// Stand-in for Windows WMI (System.Management) on machines without Windows: an object's properties by name.
using System.Collections.Generic;
using System.ComponentModel;

namespace System.Management
{
    public class ManagementBaseObject : Component
    {
        private Dictionary<string, object> _properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return _properties[propertyName]; }
            set { _properties[propertyName] = value; }
        }
    }
}
