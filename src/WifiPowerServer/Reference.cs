namespace FlipControllerWinForm.WifiPowerServer {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WifiPowerServer.IWifiPowerServer")]
    public interface IWifiPowerServer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWifiPowerServer/Initial", ReplyAction="http://tempuri.org/IWifiPowerServer/InitialResponse")]
        bool Initial();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWifiPowerServer/Initial", ReplyAction="http://tempuri.org/IWifiPowerServer/InitialResponse")]
        System.Threading.Tasks.Task<bool> InitialAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWifiPowerServer/SetPower", ReplyAction="http://tempuri.org/IWifiPowerServer/SetPowerResponse")]
        bool SetPower(bool setLow, StaticTools.wifiSetting Product);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IWifiPowerServer/SetPower", ReplyAction="http://tempuri.org/IWifiPowerServer/SetPowerResponse")]
        System.Threading.Tasks.Task<bool> SetPowerAsync(bool setLow, StaticTools.wifiSetting Product);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class WifiPowerServerClient : System.ServiceModel.ClientBase<IWifiPowerServer>, IWifiPowerServer {
        
        public WifiPowerServerClient() {
        }
        
        public WifiPowerServerClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WifiPowerServerClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WifiPowerServerClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WifiPowerServerClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public bool Initial() {
            return base.Channel.Initial();
        }
        
        public System.Threading.Tasks.Task<bool> InitialAsync() {
            return base.Channel.InitialAsync();
        }
        
        public bool SetPower(bool setLow, StaticTools.wifiSetting Product) {
            return base.Channel.SetPower(setLow, Product);
        }
        
        public System.Threading.Tasks.Task<bool> SetPowerAsync(bool setLow, StaticTools.wifiSetting Product) {
            return base.Channel.SetPowerAsync(setLow, Product);
        }
    }
}
