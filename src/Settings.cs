/*
 * XML-serialisable settings model. Settings is the root element and inherits the required
 * addresses, admin password and timeout from UrlSettingsType. It adds optional sections for the
 * download address, cash-register API, proxy, FTP and SMS, each left null when not configured. All
 * types share one XML namespace, so a saved file only loads back into these classes if the
 * namespace matches.
 */
using System;

namespace PrivOffUpload {
    /// <summary>
    /// AnonymousType plus XmlRoot make Settings the document element itself rather than a named
    /// schema type.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://vendor.example/private/office/upload")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://vendor.example/private/office/upload", IsNullable=false)]
    public class Settings  : UrlSettingsType {

        /// <summary>
        /// Filled from the "platido" option. The usage text says this address holds a {0}
        /// placeholder for the code, so it is used as a format string.
        /// </summary>
        public string DownloadPlatidoUrl {
            get;
            set;
        }

        /// <summary>
        /// Null unless -ka was given. GroupUrl and GroupToken are optional inside it.
        /// </summary>
        public KassaApiType KassaApi {
            get;
            set;
        }

        public ProxySettingsType Proxy {
            get;
            set;
        }

        public FtpSettingsType FtpSettings {
            get;
            set;
        }

        public SmsSettingsType SmsSettings {
            get;
            set;
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://vendor.example/private/office/upload")]
    public class ProxySettingsType {
        
        public string ProxyServer {
            get;
            set;
        }
        
        public int ProxyPort {
            get;
            set;
        }
        
        /// <summary>
        /// An XML choice: the serializer writes an AuthProxy element when Item holds an
        /// AuthProxyType, or a useNTLM element when it holds a bool, and reads back whichever one
        /// is present. Null writes neither element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("AuthProxy", typeof(AuthProxyType))]
        [System.Xml.Serialization.XmlElementAttribute("useNTLM", typeof(bool))]
        public object Item {
            get;
            set;
        }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://vendor.example/private/office/upload")]
    public class AuthProxyType : AuthType {
        
        /// <summary>
        /// Stored under the element name "AuthType" while the property is named AuthType1.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("AuthType")]
        public AuthProxyEnum AuthType1 {
            get;
            set;
        }
    }
    
    /// <summary>
    /// XmlInclude lists the derived types so the serializer accepts them where an AuthType is
    /// expected.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FtpSettingsType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AuthProxyType))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://vendor.example/private/office/upload")]
    public class AuthType {
        
        public string UserName {
            get;
            set;
        }
        
        public string UserPwd {
            get;
            set;
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://vendor.example/private/office/upload")]
    public class UrlSettingsType {
        
        public string UploadUrl {
            get;
            set;
        }
        
        public string DownloadUrl {
            get;
            set;
        }
        
        public string SetModeUrl {
            get;
            set;
        }

        public string UploadKUrl {
            get;
            set;
        }

        public string AdminPwd {
            get;
            set;
        }

        /// <summary>
        /// IsNullable makes a null timeout appear as an element marked xsi:nil instead of being
        /// left out.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public Nullable<Int32> Timeout {
            get;
            set;
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://vendor.example/private/office/upload")]
    public class FtpSettingsType : AuthType {
        
        public string Url {
            get;
            set;
        }
        
        /// <summary>
        /// Set from the 0|1 usepassive argument of the -f option.
        /// </summary>
        public bool UsePassive {
            get;
            set;
        }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://vendor.example/private/office/upload")]
    public class SmsSettingsType {
        
        public string SmsUrl {
            get;
            set;
        }

        public string PrivateKey {
            get;
            set;
        }

        public string PublicKey {
            get;
            set;
        }

        public string Sender {
            get;
            set;
        }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://vendor.example/private/office/upload")]
    public class KassaApiType {

        public string ApiUrl {
            get;
            set;
        }

        public string GroupUrl {
            get;
            set;
        }

        public string Token {
            get;
            set;
        }

        public string GroupToken {
            get;
            set;
        }
    }
}
