namespace FlipControllerWinForm.FlipPTPServer {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="FlipPTPServer.IFlipPTPServer")]
    public interface IFlipPTPServer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFlipPTPServer/Initial", ReplyAction="http://tempuri.org/IFlipPTPServer/InitialResponse")]
        bool Initial();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFlipPTPServer/Initial", ReplyAction="http://tempuri.org/IFlipPTPServer/InitialResponse")]
        System.Threading.Tasks.Task<bool> InitialAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFlipPTPServer/SetPTPStatus", ReplyAction="http://tempuri.org/IFlipPTPServer/SetPTPStatusResponse")]
        bool SetPTPStatus(string hardwareID, bool enable);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFlipPTPServer/SetPTPStatus", ReplyAction="http://tempuri.org/IFlipPTPServer/SetPTPStatusResponse")]
        System.Threading.Tasks.Task<bool> SetPTPStatusAsync(string hardwareID, bool enable);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class FlipPTPServerClient : System.ServiceModel.ClientBase<IFlipPTPServer>, IFlipPTPServer {
        
        public FlipPTPServerClient() {
        }
        
        public FlipPTPServerClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public FlipPTPServerClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FlipPTPServerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FlipPTPServerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public bool Initial(){
            return base.Channel.Initial();
        }
        
        public System.Threading.Tasks.Task<bool> InitialAsync(){
            return base.Channel.InitialAsync();
        }

        public bool SetPTPStatus(string hardwareID, bool enable) {
            return base.Channel.SetPTPStatus(hardwareID, enable);
        }
        
        public System.Threading.Tasks.Task<bool> SetPTPStatusAsync(string hardwareID, bool enable) {
            return base.Channel.SetPTPStatusAsync(hardwareID, enable);
        }
    }
}
