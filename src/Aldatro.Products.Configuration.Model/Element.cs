/*
 * Defines XML-serializable model types for a platform configuration document, all in the namespace
 * given by their XmlType attributes. XmlSerializer maps each public property to a child element of
 * the same name. Board nests an Mcu value, a Timer, and objects of types Host and Asics. The enums
 * limit element text to their member names. Each accessor shown only reads or writes its backing
 * field, so nothing here validates values.
 */
namespace Aldatro.Products.Configuration.Model
{
    /// <summary>
    /// Timer's three int properties have no Specified companions, so XmlSerializer always writes
    /// them and emits 0 for any frequency never set. A null peripheral is left out of the output.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.example/platform")]
    public class Timer {
        
        private string peripheralField;
        
        private int clockFrequencyField;
        
        private int elapseFrequencyFullField;
        
        private int elapseFrequencyIdleField;
        
        public string peripheral {
            get {
                return this.peripheralField;
            }
            set {
                this.peripheralField = value;
            }
        }
        
        public int clockFrequency {
            get {
                return this.clockFrequencyField;
            }
            set {
                this.clockFrequencyField = value;
            }
        }
        
        public int elapseFrequencyFull {
            get {
                return this.elapseFrequencyFullField;
            }
            set {
                this.elapseFrequencyFullField = value;
            }
        }
        
        public int elapseFrequencyIdle {
            get {
                return this.elapseFrequencyIdleField;
            }
            set {
                this.elapseFrequencyIdleField = value;
            }
        }
    }
    
    /// <summary>
    /// Board's object-typed children start as null and are omitted when written. XmlSerializer
    /// builds this class through its implicit public parameterless constructor.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.example/platform")]
    public class Board {
        
        private Mcu targetField;
        
        private Timer timerField;

        private Host hostField;
        
        private Asics asicsField;
        
        private int masterClockField;
        
        private bool masterClockFieldSpecified;
        
        public Mcu target {
            get {
                return this.targetField;
            }
            set {
                this.targetField = value;
            }
        }
        
        public Timer timer {
            get {
                return this.timerField;
            }
            set {
                this.timerField = value;
            }
        }
        
        public Host host {
            get {
                return this.hostField;
            }
            set {
                this.hostField = value;
            }
        }
        
        public Asics asics {
            get {
                return this.asicsField;
            }
            set {
                this.asicsField = value;
            }
        }
        
        /// <summary>
        /// masterClock follows XmlSerializer's Specified convention with masterClockSpecified. On
        /// write, the element is emitted only when the flag is true. On read, the flag is set true
        /// whenever the element is present.
        /// </summary>
        public int masterClock {
            get {
                return this.masterClockField;
            }
            set {
                this.masterClockField = value;
            }
        }
        
        /// <summary>
        /// XmlIgnore keeps the flag itself out of the XML. Setting masterClock alone does not make
        /// it serialize: assigning 8000000 while the flag is still false writes no masterClock
        /// element, so callers must set this to true as well.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool masterClockSpecified {
            get {
                return this.masterClockFieldSpecified;
            }
            set {
                this.masterClockFieldSpecified = value;
            }
        }
    }
    
    /// <summary>
    /// Member names are the exact element text XmlSerializer accepts and produces. Renaming or
    /// removing one breaks existing documents that use it, and unknown text makes deserialization
    /// throw.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.example/platform")]
    public enum Mcu {
        
        MSP430F5171,
        
        MSP430F5524,
        
        MSP430F5525,
        
        MSP430F5526,
        
        MSP430F5232,
        
        STM32F072C8Ux,
        
        STM32F401CBUx,
        
        STM32F405RGTx,

        KEAZ128MLK,
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.example/platform")]
    public enum SchedulingStrategy {
        
        /// <summary>
        /// timed is the only value this enum allows, so any other text for an element of this type
        /// fails to deserialize.
        /// </summary>
        timed,
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.example/platform")]
    public enum AsicType {
        
        NN1001,
        
        NN1002,

        NN1003,
    }
    
    /// <summary>
    /// AnonymousType=true records that the schema declares this enum inline rather than as a named
    /// type, which matters when a schema is exported from these classes. The serialized values are
    /// still just the member names.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.aldatro.example/platform")]
    public enum CoreFilterConstantsName {
        
        AVelCmS,
        
        BVelCmS,
        
        CVelCmS,
        
        ADelayMs,
        
        BDelayMs,
        
        CDelayMs,
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.aldatro.example/platform")]
    public enum CoreAxisAxisType {
        
        /// <summary>
        /// Matching is case-sensitive, so only these exact spellings are read back. For example, lr
        /// is rejected where LR is accepted.
        /// </summary>
        LR,
        
        LL,
        
        RL,
        
        RR,
    }
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.example/platform")]
    public enum CoreAxisName {
        
        /// <summary>
        /// Only lowercase x and y deserialize for this type, and an uppercase X makes reading
        /// throw.
        /// </summary>
        x,
        
        y,
    }
}
