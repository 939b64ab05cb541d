/*
 * Holds a device id and the passcode returned for it, as plain settable strings that Json.NET
 * binds by property name.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.DeviceAuthorization
{
    public class GetPasscodeResult
    {
        
        
        private string deviceId ;
        private string passcode ;

        public string DeviceId
        {
            get
            {
                return this.deviceId;
            }
            set
            {
                this.deviceId = value;
            }
        }

        public string Passcode
        {
            get
            {
                return this.passcode;
            }
            set
            {
                this.passcode = value;
            }
        }

        public override String ToString()
        {
            StringBuilder resultBuilder = new StringBuilder();
            resultBuilder.Append(this.GetType().FullName);
            resultBuilder.Append("[");
            StringUtil.Append(resultBuilder, "DeviceId", this.DeviceId).Append(",");
            // The literal "***" is printed in place of the passcode, so ToString never writes the
            // passcode value itself, while DeviceId is printed as is.
            StringUtil.Append(resultBuilder, "Passcode", "***");
            resultBuilder.Append("]");
            return resultBuilder.ToString();
        }
    }
}
