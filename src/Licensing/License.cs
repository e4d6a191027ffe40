/*
 * Data classes that LicensingClient fills by deserializing the license service's JSON reply with
 * Json.NET.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace LandeRen.Foundation.Licensing
{
    public class LicenseResponse
    {
        /// <summary>
        /// Features are keyed by string, each entry holding a feature's name, description, type and
        /// data as text.
        /// </summary>
        public Dictionary<string, ApplicationFeature> Features { get; set; }
        private long? _expirationdate = null;
        public long? ExpirationDate
        {
            get
            {
                // An unset or null expiration date reads back as 0, so the getter never returns
                // null even though the type is nullable.
                if (_expirationdate == null)
                {
                    return 0;
                }
                else
                {
                    return _expirationdate;
                }
            }
            set
            {
                _expirationdate = value;
            }
        }
        
        public string ProductKey { get; set; }
    }

    public class ApplicationFeature
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string Data { get; set; }



    }


}
