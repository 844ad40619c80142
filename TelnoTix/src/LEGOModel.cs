using System;
using System.ComponentModel;
using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class LEGOPrimitivePhysicsAttributes {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string inertiaTensor;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string centerOfMass;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float mass;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public byte frictionType;
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class LEGOPrimitiveGeometryBoundingAABB {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float minX;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float minY;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float minZ;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float maxX;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float maxY;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float maxZ;
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class LEGOPrimitiveConnectivityFixed {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int type;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string tag;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float ax;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float ay;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float az;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float angle;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float tx;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float ty;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float tz;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public byte axes;
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class LEGOPrimitiveConnectivityGear {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int type;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public byte toothCount;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float radius;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float ax;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float ay;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float az;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float angle;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float tx;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float ty;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float tz;
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class LEGOPrimitiveConnectivityHinge {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int type;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public byte oriented;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float ax;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float ay;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float az;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float angle;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float tx;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float ty;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float tz;
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class LEGOPrimitiveConnectivityRail {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int type;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float length;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float ax;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float ay;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float az;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float angle;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float tx;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float ty;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float tz;
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public partial class LEGOPrimitiveConnectivitySlider {
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int type;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float length;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public byte startCapped;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public byte endCapped;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float ax;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float ay;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float az;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float angle;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float tx;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float ty;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public float tz;
}
