/*
 * Defines the data and message contracts of a SOAP licence service, plus a WCF client whose
 * Activate call sends an ActivationInfo and returns the service's ReturnInfomation. Activate wraps
 * the info in an ActivateRequest and sends it over the ClientBase channel. It then takes
 * ActivateResult out of the wrapped response. The names, namespaces and Order values in the
 * attributes fix the XML on the wire, so they must stay exactly as the service expects.
 */
namespace Dravario.LicenseService {
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    /// <summary>
    /// Serialised as an ArrayOfString element whose items are each written as a string element.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContractAttribute(Name="ArrayOfString", Namespace="http://tempuri.org/", ItemName="string")]
    public class ArrayOfString : System.Collections.Generic.List<string> {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="ActivationInfo", Namespace="http://tempuri.org/")]
    public class ActivationInfo {
        
        /// <summary>
        /// EmitDefaultValue false drops a null member from the XML instead of writing it as nil.
        /// Order fixes the element sequence, from HardWareID at 0 to ActivateOS at 6.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public ArrayOfString HardWareID { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Version { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Type { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string SerialNum { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Description { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string ActivateIP { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string ActivateOS { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="ReturnInfomation", Namespace="http://tempuri.org/")]
    public class ReturnInfomation {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string License { get; set; }
        
        /// <summary>
        /// IsRequired means Result is always written, and reading a reply that has no Result
        /// element throws a serialization error.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public ReturnResult Result { get; set; }
    }
    
    [System.ServiceModel.MessageContractAttribute()]
    public class HelloRequest {
    }
    
    [System.ServiceModel.MessageContractAttribute()]
    public class HelloResponse {
    }
    
    /// <summary>
    /// Being wrapped, the ai member travels inside an element named Activate, which is the body
    /// shape the service's operation expects.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(WrapperName="Activate", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class ActivateRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ActivationInfo ai;
    }
    
    [System.ServiceModel.MessageContractAttribute(WrapperName="ActivateResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class ActivateResponse {
        
        /// <summary>
        /// Filled from the ActivateResult element inside the ActivateResponse wrapper. Activate
        /// returns only this field.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ReturnInfomation ActivateResult;
    }
    
    [System.ServiceModel.MessageContractAttribute()]
    public class GetUpdateUrlRequest {
    }
    
    [System.ServiceModel.MessageContractAttribute()]
    public class GetUpdateUrlResponse {
    }
    
    public class ActivateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        public ActivateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public ReturnInfomation Result {
            get {
                // Throws here if the asynchronous call failed or was cancelled, before the results
                // array is read, so a failed call never yields a ReturnInfomation.
                base.RaiseExceptionIfNecessary();
                return ((ReturnInfomation)(this.results[0]));
            }
        }
    }
    
    /// <summary>
    /// SOAP 1.1 client of the licence service; its endpoint comes from the configuration
    /// (contract LicenseService.LicenseServiceSoap).
    /// </summary>
    public class LicenseServiceSoapClient : System.ServiceModel.ClientBase<LicenseServiceSoap> {
        
        /// <summary>
        /// A SOAP fault or communication failure thrown by the channel passes straight out of this
        /// method, which adds no handling of its own.
        /// </summary>
        public ReturnInfomation Activate(ActivationInfo ai) {
            ActivateRequest inValue = new ActivateRequest();
            inValue.ai = ai;
            return base.Channel.Activate(inValue).ActivateResult;
        }
    }
}
