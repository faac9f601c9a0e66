/*
 * Holds the stored license state (key, trial start, grace-period start, last server validation and
 * expiration) as a JSON data contract, and tracks whether it has changed since it was loaded or
 * saved. Dates are kept as ISO 8601 strings in the serialized fields and exposed as DateTime
 * properties, with NODATE standing for a missing string in both directions. Each setter ORs a
 * change test into dirty, so Dirty stays true until Persist writes the entry or Clear is called
 * with true.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using DraneVo.Util;

namespace DraneVo.License {
    // DataContract for serializing license properties file.
   [DataContract]
   internal class LicenseEntry {

        internal String LicenseKey {
            get {
                return key;
            }
            set {
                // String != compares by value, so assigning the current key leaves dirty as it
                // was.
                dirty |= value != key;
                key = value;
            }
        }

        internal DateTime TrialStartDateTime {
            get {
                return (trialStart == null) ? NODATE :  DateUtils.ISO8601StringToDate(trialStart);
           }
            set {
                // NODATE maps to null, which leaves the member out of the JSON because
                // EmitDefaultValue is false. For example, setting NODATE while trialStart is
                // already null leaves dirty unchanged, and any other date is compared as its ISO
                // 8601 string.
                String date = value == NODATE ? null : DateUtils.DateToISO8601String(value);
                dirty |= date != trialStart;
                trialStart = date;
            }
        }

        internal DateTime GracePeriodStartDateTime {
            get {
                return (gracePeriodStart == null) ? NODATE : DateUtils.ISO8601StringToDate(gracePeriodStart);
            }
            set {
                String date = value == NODATE ? null : DateUtils.DateToISO8601String(value);
                dirty |= date != gracePeriodStart;
                gracePeriodStart = date;
            }
        }

        internal DateTime LastValidationDateTime {
            get {
                return (lastValidationByServer == null) ? NODATE : DateUtils.ISO8601StringToDate(lastValidationByServer);
            }
            set {
                String date = value == NODATE ? null : DateUtils.DateToISO8601String(value);
                dirty |= date != lastValidationByServer;
                lastValidationByServer = date;
            }
        }
        
        internal DateTime ExpirationDateTime {
            get {
                return (expiration == null) ? NODATE : DateUtils.ISO8601StringToDate(expiration);
            }
            set {
                String date = value == NODATE ? null : DateUtils.DateToISO8601String(value);
                dirty |= date != expiration;
                expiration = date;
            }
        }

        /// <summary>
        /// Only trial start, grace start and key count here, so an entry holding just a validation
        /// or expiration date still reports empty.
        /// </summary>
        internal bool IsEmptyLicense {
            get {
                return trialStart == null && gracePeriodStart == null && key == null;
            }
        }

        internal bool Dirty {
            get {
                return dirty;
            }
         }

        [DataMember(Name = "trialStart", EmitDefaultValue = false, IsRequired = false)]
        internal String trialStart;

        [DataMember(Name = "key", EmitDefaultValue = false, IsRequired = false)]
        internal String key;
            
        [DataMember(Name = "lastValidationByServer", EmitDefaultValue = false, IsRequired = false)]
        internal String lastValidationByServer;

        [DataMember(Name = "gracePeriodStart", EmitDefaultValue = false, IsRequired = false)]
        internal String gracePeriodStart;

        [DataMember(Name = "licenseExpiration", EmitDefaultValue = false, IsRequired = false)]
        internal String expiration;

        private bool dirty;

        private static DateTime NODATE = DraneVo.Util.DateUtils.NULL_DATE;

        /// <summary>
        /// Goes through the property setters, so dirty becomes true if any value was set, unless
        /// clearDirtyFlag resets it afterwards.
        /// </summary>
        internal void Clear(bool clearDirtyFlag) {
            LicenseKey = null;
            ExpirationDateTime = NODATE;
            LastValidationDateTime = NODATE;
            GracePeriodStartDateTime = NODATE;
            TrialStartDateTime = NODATE;
            if (clearDirtyFlag) dirty = false;
        }
        /// <summary>
        /// dirty is cleared only after WriteObject returns, so a write that throws leaves the entry
        /// marked changed.
        /// </summary>
        internal void Persist(Stream writeStream) {
            WriteObject(writeStream, this);
            dirty = false;
        }

        // Class methods

        // Serialize method for the LicenseEntry object
        internal static void WriteObject(Stream writeStream, LicenseEntry license) {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(LicenseEntry));
            serializer.WriteObject(writeStream, license);
        }

        // Deserialize method for the LicenseEntry object
        internal static LicenseEntry ReadObject(Stream readStream) {
            // The serializer fills the fields without running field initializers, so a freshly
            // read entry has dirty false.
            DataContractJsonSerializer deSerializer = new DataContractJsonSerializer(typeof(LicenseEntry));
            return (LicenseEntry)deSerializer.ReadObject(readStream);
        }

        internal static LicenseEntry ReadObject(byte[] buffer) {
            MemoryStream stream = new MemoryStream(buffer);
            // Reads from the start of the buffer; the stream is not disposed here.
            stream.Seek(0, SeekOrigin.Begin);
            return ReadObject(stream);
        }
    }
}
