using System.Diagnostics;
using System.Xml.Serialization;
using System;
using System.Xml.Schema;
using System.ComponentModel;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public partial class Blacklist {
    
    private bool maintenanceModeField;
    
    private string maintenanceModeUntilDateField;
    
    private string maintenanceModeUntilTimeField;

    private bool resetFirmAccessCounterField;
    
    private bool blockContainerField;

    private bool removeContainerField;

    private BlacklistSerial[] containerField;
    
    /// <remarks/>
    public bool MaintenanceMode {
        get {
            return this.maintenanceModeField;
        }
        set {
            this.maintenanceModeField = value;
        }
    }
    
    /// <remarks/>
    public string MaintenanceModeUntilDate {
        get {
            return this.maintenanceModeUntilDateField;
        }
        set {
            this.maintenanceModeUntilDateField = value;
        }
    }
    
    /// <remarks/>
    public string MaintenanceModeUntilTime {
        get {
            return this.maintenanceModeUntilTimeField;
        }
        set {
            this.maintenanceModeUntilTimeField = value;
        }
    }
    
    /// <remarks/>
    public bool ResetFirmAccessCounter {
        get {
            return this.resetFirmAccessCounterField;
        }
        set {
            this.resetFirmAccessCounterField = value;
        }
    }
    
    /// <remarks/>
    public bool BlockContainer {
        get {
            return this.blockContainerField;
        }
        set {
            this.blockContainerField = value;
        }
    }

    /// <remarks/>
    public bool RemoveContainer {
        get {
            return this.removeContainerField;
        }
        set {
            this.removeContainerField = value;
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlArrayItemAttribute("Serial", IsNullable=false)]
    public BlacklistSerial[] Container {
        get {
            return this.containerField;
        }
        set {
            this.containerField = value;
        }
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class BlacklistSerial {
    
    private string noField;
    
    private uint firmcodeField;
    
    private bool removeContainerField;

    private bool resetFirmAccessCounterField;

    private bool blockContainerField;

    /// <remarks/>
    public string No {
        get {
            return this.noField;
        }
        set {
            this.noField = value;
        }
    }
    
    /// <remarks/>
    public uint Firmcode {
        get {
            return this.firmcodeField;
        }
        set {
            this.firmcodeField = value;
        }
    }

    /// <remarks/>
    public bool RemoveContainer {
        get {
            return this.removeContainerField;
        }
        set {
            this.removeContainerField = value;
        }
    }

    /// <remarks/>
    public bool ResetFirmAccessCounter {
        get {
            return this.resetFirmAccessCounterField;
        }
        set {
            this.resetFirmAccessCounterField = value;
        }
    }

    /// <remarks/>
    public bool BlockContainer {
        get {
            return this.blockContainerField;
        }
        set {
            this.blockContainerField = value;
        }
    }
}
