/*
 * Holds the single boolean answer to whether access to a device is granted; it is false until set,
 * and ToString prints it after the type name.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.DeviceAuthorization
{
    public class IsAccessToDeviceGrantedAccessibilityResult
    {
        
        
        private bool granted ;

        public bool Granted
        {
            get
            {
                return this.granted;
            }
            set
            {
                this.granted = value;
            }
        }

        public override String ToString()
        {
            StringBuilder resultBuilder = new StringBuilder();
            resultBuilder.Append(this.GetType().FullName);
            resultBuilder.Append("[");
            StringUtil.Append(resultBuilder, "Granted", this.Granted);
            resultBuilder.Append("]");
            return resultBuilder.ToString();
        }
    }
}
