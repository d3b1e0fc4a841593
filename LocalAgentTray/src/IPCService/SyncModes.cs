namespace LocalAgentTray.IPCService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SyncModes", Namespace="http://schemas.datacontract.org/2004/07/DravoTia.configuration")]
    public enum SyncModes : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        pullSync = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        pushSync = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        thinAgentSync = 2,
    }
}
