namespace Privevex.Noah.ActionConverters.RemHit.PRIVEVEXRemStandard500
{
  
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
  public enum MeasurementIdentification {
    /// <remarks/>
    Undefined,
    /// <remarks/>
    Audiometry,
    /// <remarks/>
    TargetCurve,
    /// <remarks/>
    UnaidedResponse,
    /// <remarks/>
    OccludedResponse,
    /// <remarks/>
    InsertionResponseCompensated,
    /// <remarks/>
    AidedResponse,
    /// <remarks/>
    InputOutput,
    /// <remarks/>
    HarmonicDistortion,
    /// <remarks/>
    OcclusionEffect,
    /// <remarks/>
    RealEarToCouplerDifference,
    /// <remarks/>
    XSPL90,
    /// <remarks/>
    FullOnGain,
    /// <remarks/>
    FrequencyResponse,
    /// <remarks/>
    BatteryCurrent,
    /// <remarks/>
    IntermodulationDistortion,
    /// <remarks/>
    EquivalentInputNoise,
    /// <remarks/>
    AttackRecovery,
    /// <remarks/>
    InductionCoil,
    /// <remarks/>
    User1,
    /// <remarks/>
    User2,
    /// <remarks/>
    User3,
    /// <remarks/>
    InsertionResponseUncompensated,
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
  public enum FittingRule {
    /// <remarks/>
    Undefined,
    /// <remarks/>
    POGO,
    /// <remarks/>
    POGOII,
    /// <remarks/>
    NAL,
    /// <remarks/>
    NALProf,
    /// <remarks/>
    Berger,
    /// <remarks/>
    HalfGain,
    /// <remarks/>
    ThirdGain,
    /// <remarks/>
    DSL,
    /// <remarks/>
    LIBBY,
    /// <remarks/>
    Byrne,
    /// <remarks/>
    CoxMSU,
    /// <remarks/>
    User1,
    /// <remarks/>
    User2,
    /// <remarks/>
    User3,
    /// <remarks/>
    User4,
    /// <remarks/>
    User5,
    /// <remarks/>
    User6,
    /// <remarks/>
    User7,
    /// <remarks/>
    User8,
    /// <remarks/>
    User9,
    /// <remarks/>
    User10,
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
  public enum HearingInstrumentType {
    
    /// <remarks/>
    Undefined,
    
    /// <remarks/>
    ITE,
    
    /// <remarks/>
    BTE,
    
    /// <remarks/>
    ITC,
    
    /// <remarks/>
    MITC,
    
    /// <remarks/>
    Body,
    
    /// <remarks/>
    User1,
    
    /// <remarks/>
    User2,
    
    /// <remarks/>
    User3,
    
    /// <remarks/>
    User4,
    
    /// <remarks/>
    User5,
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
  public enum SignalOutputType {
    
    /// <remarks/>
    Undefined,
    
    /// <remarks/>
    InternalBox,
    
    /// <remarks/>
    ExternalBox,
    
    /// <remarks/>
    FreeField,
    
    /// <remarks/>
    InternalBoxCoil,
    
    /// <remarks/>
    ExternalBoxCoil,
    
    /// <remarks/>
    FreeFieldInductionCoil,
    
    /// <remarks/>
    AirConduction,
    
    /// <remarks/>
    User1,
    
    /// <remarks/>
    User2,
    
    /// <remarks/>
    User3,
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
  public enum SignalType {
    
    /// <remarks/>
    Undefined,
    
    /// <remarks/>
    Tone,
    
    /// <remarks/>
    Warble,
    
    /// <remarks/>
    NarrNoise,
    
    /// <remarks/>
    TwoTone,
    
    /// <remarks/>
    WhiteNoise,
    
    /// <remarks/>
    PinkNoise,
    
    /// <remarks/>
    SpeechNoise,
    
    /// <remarks/>
    Patient,
    
    /// <remarks/>
    User1,
    
    /// <remarks/>
    User2,
    
    /// <remarks/>
    User3,
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
  public enum MeasurementMode {
    
    /// <remarks/>
    Undefined,
    
    /// <remarks/>
    Sweep,
    
    /// <remarks/>
    FastFourierTransform,
    
    /// <remarks/>
    TimeMeasurement,
    
    /// <remarks/>
    Battery,
    
    /// <remarks/>
    User1,
    
    /// <remarks/>
    User2,
    
    /// <remarks/>
    User3,
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
  public enum CouplerType {
    
    /// <remarks/>
    Undefined,
    
    /// <remarks/>
    None,
    
    /// <remarks/>
    RealEar,
    
    /// <remarks/>
    Coupler711,
    
    /// <remarks/>
    Coupler2cc,
    
    /// <remarks/>
    FreiburgerConicalCoupler,
    
    /// <remarks/>
    FreiburgerConicalChildrenCoupler,
    
    /// <remarks/>
    User1,
    
    /// <remarks/>
    User2,
    
    /// <remarks/>
    User3,
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
  public enum BatteryType {
    
    /// <remarks/>
    Undefined,
    
    /// <remarks/>
    None,
    
    /// <remarks/>
    Mercury,
    
    /// <remarks/>
    ZincAir,
    
    /// <remarks/>
    OtherType,
    
    /// <remarks/>
    User1,
    
    /// <remarks/>
    User2,
    
    /// <remarks/>
    User3,
  }
  
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.privevex.com/Measurement/RealEar")]
  public enum BatteryPillType {
    
    /// <remarks/>
    Undefined,
    
    /// <remarks/>
    None,
    
    /// <remarks/>
    Battery312,
    
    /// <remarks/>
    Battery13,
    
    /// <remarks/>
    Battery230,
    
    /// <remarks/>
    Battery675,
    
    /// <remarks/>
    User1,
    
    /// <remarks/>
    User2,
    
    /// <remarks/>
    User3,
  }
}
