/*
 * Describes a certificate type as a name plus a list of property definitions, and checks whether a
 * row carries every defined property. Changes to TypeName raise PropertyChanged, and ToString
 * returns the name so the type is displayed by it.
 */
using Garrora.Data;
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace Garrora.CertificateBuilder.Core.CertificateCore
{
    public class CertificateType : INotifyPropertyChanged
    {
        private string _typename;
        public string TypeName 
        { 
            get { return _typename; } 
            set { 
                if (value != null)
                {
                    // Spaces are stripped, so "Test Cert" is stored as "TestCert"; assigning null
                    // is ignored, which keeps the previous name and raises no change.
                    _typename = value.Replace(" ", "");
                    RaisePropertyChanged("TypeName");
                } 
            } 
        }
        public List<CertificateProperty> TypeProperties { get; set; } = new List<CertificateProperty>();
        
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propname)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propname));
        }

        public override string ToString()
        {
            return TypeName;
        }

        /// <summary>
        /// Matches by PropertyName only and stops at the first missing name. Extra row properties
        /// do not fail the check, and an empty TypeProperties list yields true.
        /// </summary>
        public bool IsRowVerified(GarroraListRow row)
        {
            bool containsAllProperties = true;

            foreach (CertificateProperty cp in TypeProperties)
            {
                //see if exists
                if (row.RowProperties.Find(o => { return o.PropertyName == cp.PropertyName;}) == null)
                {
                    containsAllProperties = false;
                    break;
                }
            }
            return containsAllProperties;
        }

    }
}
