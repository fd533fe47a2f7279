namespace Dravario.LicenseService {
    using System.Runtime.Serialization;
    using System.ServiceModel;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="LicenseService.LicenseServiceSoap")]
    public interface LicenseServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/Hello", ReplyAction="*")]
        HelloResponse Hello(HelloRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/Hello", ReplyAction="*")]
        System.IAsyncResult BeginHello(HelloRequest request, System.AsyncCallback callback, object asyncState);
        
        HelloResponse EndHello(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/Activate", ReplyAction="*")]
        ActivateResponse Activate(ActivateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/Activate", ReplyAction="*")]
        System.IAsyncResult BeginActivate(ActivateRequest request, System.AsyncCallback callback, object asyncState);
        
        ActivateResponse EndActivate(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetUpdateUrl", ReplyAction="*")]
        GetUpdateUrlResponse GetUpdateUrl(GetUpdateUrlRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/GetUpdateUrl", ReplyAction="*")]
        System.IAsyncResult BeginGetUpdateUrl(GetUpdateUrlRequest request, System.AsyncCallback callback, object asyncState);
        
        GetUpdateUrlResponse EndGetUpdateUrl(System.IAsyncResult result);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ReturnResult", Namespace="http://tempuri.org/")]
    public enum ReturnResult : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoSuchSerial = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ActivateSuccess = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReActivateSuccess = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BadDriveSN = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TooManyActivateCount = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnknownException = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SerialNumBeenExpired = 6,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UpdateOption", Namespace="http://tempuri.org/")]
    public enum UpdateOption : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UsedForTest = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UsedForPublish = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotAvailable = 2,
    }
}
