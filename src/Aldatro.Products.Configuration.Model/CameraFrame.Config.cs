namespace Aldatro.Products.Configuration.Model {
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    [System.Xml.Serialization.XmlRootAttribute("project", Namespace="http://www.aldatro.com/platform", IsNullable=false)]
    public class Project {
        
        private string nameField;
        
        private int versionField;
        
        private Customer customerField;
        
        private Board hardwareField;
        
        private Platform firmwareField;
        
        private decimal schemaVersionField;
        
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public int version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        public Customer customer {
            get {
                return this.customerField;
            }
            set {
                this.customerField = value;
            }
        }
        
        public Board hardware {
            get {
                return this.hardwareField;
            }
            set {
                this.hardwareField = value;
            }
        }
        
        public Platform firmware {
            get {
                return this.firmwareField;
            }
            set {
                this.firmwareField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal schemaVersion {
            get {
                return this.schemaVersionField;
            }
            set {
                this.schemaVersionField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class Customer {
        
        private string companyField;
        
        private string contactField;
        
        private string emailField;
        
        private string phoneField;
        
        public string company {
            get {
                return this.companyField;
            }
            set {
                this.companyField = value;
            }
        }
        
        public string contact {
            get {
                return this.contactField;
            }
            set {
                this.contactField = value;
            }
        }
        
        public string email {
            get {
                return this.emailField;
            }
            set {
                this.emailField = value;
            }
        }
        
        public string phone {
            get {
                return this.phoneField;
            }
            set {
                this.phoneField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class RGBIO {
        
        private string peripheralField;
        
        private int numberOfBussesField;
        
        private int numberOfLedsField;
        
        public string peripheral {
            get {
                return this.peripheralField;
            }
            set {
                this.peripheralField = value;
            }
        }
        
        public int numberOfBusses {
            get {
                return this.numberOfBussesField;
            }
            set {
                this.numberOfBussesField = value;
            }
        }
        
        public int numberOfLeds {
            get {
                return this.numberOfLedsField;
            }
            set {
                this.numberOfLedsField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class IOControl {
        
        private int indexField;
        
        private string nameField;
        
        private RGBIO rgbIoField;
        
        public int index {
            get {
                return this.indexField;
            }
            set {
                this.indexField = value;
            }
        }
        
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public RGBIO rgbIo {
            get {
                return this.rgbIoField;
            }
            set {
                this.rgbIoField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class Blob {
        
        private int indexField;
        
        private string nameField;
        
        private Frequency frequencyField;
        
        private DiodeRange diodeRangeField;
        
        public int index {
            get {
                return this.indexField;
            }
            set {
                this.indexField = value;
            }
        }
        
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public Frequency frequency {
            get {
                return this.frequencyField;
            }
            set {
                this.frequencyField = value;
            }
        }
        
        public DiodeRange diodeRange {
            get {
                return this.diodeRangeField;
            }
            set {
                this.diodeRangeField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class Frequency {
        
        private int fullPrescalerField;
        
        private int idlePrescalerField;
        
        private int stylusPrescalerField;
        
        private bool stylusPrescalerFieldSpecified;
        
        public int fullPrescaler {
            get {
                return this.fullPrescalerField;
            }
            set {
                this.fullPrescalerField = value;
            }
        }
        
        public int idlePrescaler {
            get {
                return this.idlePrescalerField;
            }
            set {
                this.idlePrescalerField = value;
            }
        }
        
        public int stylusPrescaler {
            get {
                return this.stylusPrescalerField;
            }
            set {
                this.stylusPrescalerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool stylusPrescalerSpecified {
            get {
                return this.stylusPrescalerFieldSpecified;
            }
            set {
                this.stylusPrescalerFieldSpecified = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class DiodeRange {
        
        private int firstLedIndexField;
        
        private int lastLedIndexField;
        
        private int firstPdIndexField;
        
        private int lastPdIndexField;
        
        public int firstLedIndex {
            get {
                return this.firstLedIndexField;
            }
            set {
                this.firstLedIndexField = value;
            }
        }
        
        public int lastLedIndex {
            get {
                return this.lastLedIndexField;
            }
            set {
                this.lastLedIndexField = value;
            }
        }
        
        public int firstPdIndex {
            get {
                return this.firstPdIndexField;
            }
            set {
                this.firstPdIndexField = value;
            }
        }
        
        public int lastPdIndex {
            get {
                return this.lastPdIndexField;
            }
            set {
                this.lastPdIndexField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class SignalFilterIir {
        
        private float sensitivityField;
        
        public float sensitivity {
            get {
                return this.sensitivityField;
            }
            set {
                this.sensitivityField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class SignalFilter {
        
        private SignalFilterIir itemField;
        
        [System.Xml.Serialization.XmlElementAttribute("iir")]
        public SignalFilterIir Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class Air {
        
        private int indexField;
        
        private string nameField;
        
        private Frequency frequencyField;
        
        private DiodeRange diodeRangeField;
        
        private string min_max_pathField;
        
        private string sig_to_loc_pathField;
        
        private string hotspots_backward_pathField;
        
        private string hotspots_forward_pathField;
        
        private int nPeaksField;
        
        private int nSensorsBeforeField;
        
        private string gainsField;
        
        private string biasesField;
        
        private string scalesField;
        
        private int nObjectsDetectedMaxField;
        
        private int nObjectsTrackedMaxField;
        
        private bool reverseXField;
        
        private bool reverseXFieldSpecified;
        
        private string screenSizeMmField;
        
        private string screenOffsetMmField;
        
        private bool useLocationMeshField;
        
        private string hotspotSpacingMmField;
        
        private float sideLocOffsetMmField;
        
        private bool skipRedundantField;
        
        private bool doReuseCurrentsField;
        
        private bool doReuseCurrentsFieldSpecified;
        
        private float signalThresholdPeakField;
        
        private float signalThresholdDetectionField;
        
        private float signalThresholdTrackingStartField;
        
        private float trackingSensitivityField;
        
        private float trackingPredictionField;
        
        private float trackingMaxDistanceMmField;
        
        private float trackingMinDistanceNewMmField;
        
        private float trackingMinDistanceDetectedMmField;
        
        private SignalFilter signalFilterField;
        
        public int index {
            get {
                return this.indexField;
            }
            set {
                this.indexField = value;
            }
        }
        
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public Frequency frequency {
            get {
                return this.frequencyField;
            }
            set {
                this.frequencyField = value;
            }
        }
        
        public DiodeRange diodeRange {
            get {
                return this.diodeRangeField;
            }
            set {
                this.diodeRangeField = value;
            }
        }
        
        public string min_max_path {
            get {
                return this.min_max_pathField;
            }
            set {
                this.min_max_pathField = value;
            }
        }
        
        public string sig_to_loc_path {
            get {
                return this.sig_to_loc_pathField;
            }
            set {
                this.sig_to_loc_pathField = value;
            }
        }
        
        public string hotspots_backward_path {
            get {
                return this.hotspots_backward_pathField;
            }
            set {
                this.hotspots_backward_pathField = value;
            }
        }
        
        public string hotspots_forward_path {
            get {
                return this.hotspots_forward_pathField;
            }
            set {
                this.hotspots_forward_pathField = value;
            }
        }
        
        public int nPeaks {
            get {
                return this.nPeaksField;
            }
            set {
                this.nPeaksField = value;
            }
        }
        
        public int nSensorsBefore {
            get {
                return this.nSensorsBeforeField;
            }
            set {
                this.nSensorsBeforeField = value;
            }
        }
        
        public string gains {
            get {
                return this.gainsField;
            }
            set {
                this.gainsField = value;
            }
        }
        
        public string biases {
            get {
                return this.biasesField;
            }
            set {
                this.biasesField = value;
            }
        }
        
        public string scales {
            get {
                return this.scalesField;
            }
            set {
                this.scalesField = value;
            }
        }
        
        public int nObjectsDetectedMax {
            get {
                return this.nObjectsDetectedMaxField;
            }
            set {
                this.nObjectsDetectedMaxField = value;
            }
        }
        
        public int nObjectsTrackedMax {
            get {
                return this.nObjectsTrackedMaxField;
            }
            set {
                this.nObjectsTrackedMaxField = value;
            }
        }
        
        public bool reverseX {
            get {
                return this.reverseXField;
            }
            set {
                this.reverseXField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool reverseXSpecified {
            get {
                return this.reverseXFieldSpecified;
            }
            set {
                this.reverseXFieldSpecified = value;
            }
        }
        
        public string screenSizeMm {
            get {
                return this.screenSizeMmField;
            }
            set {
                this.screenSizeMmField = value;
            }
        }
        
        public string screenOffsetMm {
            get {
                return this.screenOffsetMmField;
            }
            set {
                this.screenOffsetMmField = value;
            }
        }
        
        public bool useLocationMesh {
            get {
                return this.useLocationMeshField;
            }
            set {
                this.useLocationMeshField = value;
            }
        }
        
        public string hotspotSpacingMm {
            get {
                return this.hotspotSpacingMmField;
            }
            set {
                this.hotspotSpacingMmField = value;
            }
        }
        
        public float sideLocOffsetMm {
            get {
                return this.sideLocOffsetMmField;
            }
            set {
                this.sideLocOffsetMmField = value;
            }
        }
        
        public bool skipRedundant {
            get {
                return this.skipRedundantField;
            }
            set {
                this.skipRedundantField = value;
            }
        }
        
        public bool doReuseCurrents {
            get {
                return this.doReuseCurrentsField;
            }
            set {
                this.doReuseCurrentsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doReuseCurrentsSpecified {
            get {
                return this.doReuseCurrentsFieldSpecified;
            }
            set {
                this.doReuseCurrentsFieldSpecified = value;
            }
        }
        
        public float signalThresholdPeak {
            get {
                return this.signalThresholdPeakField;
            }
            set {
                this.signalThresholdPeakField = value;
            }
        }
        
        public float signalThresholdDetection {
            get {
                return this.signalThresholdDetectionField;
            }
            set {
                this.signalThresholdDetectionField = value;
            }
        }
        
        public float signalThresholdTrackingStart {
            get {
                return this.signalThresholdTrackingStartField;
            }
            set {
                this.signalThresholdTrackingStartField = value;
            }
        }
        
        public float trackingSensitivity {
            get {
                return this.trackingSensitivityField;
            }
            set {
                this.trackingSensitivityField = value;
            }
        }
        
        public float trackingPrediction {
            get {
                return this.trackingPredictionField;
            }
            set {
                this.trackingPredictionField = value;
            }
        }
        
        public float trackingMaxDistanceMm {
            get {
                return this.trackingMaxDistanceMmField;
            }
            set {
                this.trackingMaxDistanceMmField = value;
            }
        }
        
        public float trackingMinDistanceNewMm {
            get {
                return this.trackingMinDistanceNewMmField;
            }
            set {
                this.trackingMinDistanceNewMmField = value;
            }
        }
        
        public float trackingMinDistanceDetectedMm {
            get {
                return this.trackingMinDistanceDetectedMmField;
            }
            set {
                this.trackingMinDistanceDetectedMmField = value;
            }
        }
        
        public SignalFilter signalFilter {
            get {
                return this.signalFilterField;
            }
            set {
                this.signalFilterField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class CoreFilterConstants {
        
        private CoreFilterConstantsName nameField;
        
        private string constantsField;
        
        public CoreFilterConstantsName name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string constants {
            get {
                return this.constantsField;
            }
            set {
                this.constantsField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class CoreLensInfo {
        
        private int phsicalWidthField;
        
        private int phsicalHeightField;
        
        private int activePhysicalLeftOffsetField;
        
        private int activePhysicalRightOffsetField;
        
        private int activePhysicalTopOffsetField;
        
        private int activePhysicalBottomOffsetField;
        
        private int xLedEdgeField;
        
        private int xLedDefaultField;
        
        private int xPdEdgeField;
        
        private int xPdDefaultField;
        
        private int yLedEdgeField;
        
        private int yLedDefaultField;
        
        private int yPdEdgeField;
        
        private int yPdDefaultField;
        
        public int phsicalWidth {
            get {
                return this.phsicalWidthField;
            }
            set {
                this.phsicalWidthField = value;
            }
        }
        
        public int phsicalHeight {
            get {
                return this.phsicalHeightField;
            }
            set {
                this.phsicalHeightField = value;
            }
        }
        
        public int activePhysicalLeftOffset {
            get {
                return this.activePhysicalLeftOffsetField;
            }
            set {
                this.activePhysicalLeftOffsetField = value;
            }
        }
        
        public int activePhysicalRightOffset {
            get {
                return this.activePhysicalRightOffsetField;
            }
            set {
                this.activePhysicalRightOffsetField = value;
            }
        }
        
        public int activePhysicalTopOffset {
            get {
                return this.activePhysicalTopOffsetField;
            }
            set {
                this.activePhysicalTopOffsetField = value;
            }
        }
        
        public int activePhysicalBottomOffset {
            get {
                return this.activePhysicalBottomOffsetField;
            }
            set {
                this.activePhysicalBottomOffsetField = value;
            }
        }
        
        public int xLedEdge {
            get {
                return this.xLedEdgeField;
            }
            set {
                this.xLedEdgeField = value;
            }
        }
        
        public int xLedDefault {
            get {
                return this.xLedDefaultField;
            }
            set {
                this.xLedDefaultField = value;
            }
        }
        
        public int xPdEdge {
            get {
                return this.xPdEdgeField;
            }
            set {
                this.xPdEdgeField = value;
            }
        }
        
        public int xPdDefault {
            get {
                return this.xPdDefaultField;
            }
            set {
                this.xPdDefaultField = value;
            }
        }
        
        public int yLedEdge {
            get {
                return this.yLedEdgeField;
            }
            set {
                this.yLedEdgeField = value;
            }
        }
        
        public int yLedDefault {
            get {
                return this.yLedDefaultField;
            }
            set {
                this.yLedDefaultField = value;
            }
        }
        
        public int yPdEdge {
            get {
                return this.yPdEdgeField;
            }
            set {
                this.yPdEdgeField = value;
            }
        }
        
        public int yPdDefault {
            get {
                return this.yPdDefaultField;
            }
            set {
                this.yPdDefaultField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class CoreAxis {
        
        private CoreAxisName nameField;
        
        private bool axisMirroredField;
        
        private CoreAxisAxisType axisTypeField;
        
        private DiodeRange diodeRangeField;
        
        private int firstSignalIndexField;
        
        private int lastSignalIndexField;
        
        public CoreAxisName name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public bool axisMirrored {
            get {
                return this.axisMirroredField;
            }
            set {
                this.axisMirroredField = value;
            }
        }
        
        public CoreAxisAxisType axisType {
            get {
                return this.axisTypeField;
            }
            set {
                this.axisTypeField = value;
            }
        }
        
        public DiodeRange diodeRange {
            get {
                return this.diodeRangeField;
            }
            set {
                this.diodeRangeField = value;
            }
        }
        
        public int firstSignalIndex {
            get {
                return this.firstSignalIndexField;
            }
            set {
                this.firstSignalIndexField = value;
            }
        }
        
        public int lastSignalIndex {
            get {
                return this.lastSignalIndexField;
            }
            set {
                this.lastSignalIndexField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class Core {
        
        private int indexField;
        
        private string nameField;
        
        private Frequency frequencyField;
        
        private int numberOfPdsField;
        
        private int numberOfLedsField;
        
        private int numberOfSignalsField;
        
        private int maxNumberOfContactPointsField;
        
        private CoreAxisName idleAxisField;
        
        private bool firstLedOnXAxisField;
        
        private CoreAxis[] axesField;
        
        private CoreLensInfo lensinfoField;
        
        private CoreFilterConstants[] filterField;
        
        public int index {
            get {
                return this.indexField;
            }
            set {
                this.indexField = value;
            }
        }
        
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public Frequency frequency {
            get {
                return this.frequencyField;
            }
            set {
                this.frequencyField = value;
            }
        }
        
        public int numberOfPds {
            get {
                return this.numberOfPdsField;
            }
            set {
                this.numberOfPdsField = value;
            }
        }
        
        public int numberOfLeds {
            get {
                return this.numberOfLedsField;
            }
            set {
                this.numberOfLedsField = value;
            }
        }
        
        public int numberOfSignals {
            get {
                return this.numberOfSignalsField;
            }
            set {
                this.numberOfSignalsField = value;
            }
        }
        
        public int maxNumberOfContactPoints {
            get {
                return this.maxNumberOfContactPointsField;
            }
            set {
                this.maxNumberOfContactPointsField = value;
            }
        }
        
        public CoreAxisName idleAxis {
            get {
                return this.idleAxisField;
            }
            set {
                this.idleAxisField = value;
            }
        }
        
        public bool firstLedOnXAxis {
            get {
                return this.firstLedOnXAxisField;
            }
            set {
                this.firstLedOnXAxisField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("axis", IsNullable=false)]
        public CoreAxis[] axes {
            get {
                return this.axesField;
            }
            set {
                this.axesField = value;
            }
        }
        
        public CoreLensInfo lensinfo {
            get {
                return this.lensinfoField;
            }
            set {
                this.lensinfoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("constants", IsNullable=false)]
        public CoreFilterConstants[] filter {
            get {
                return this.filterField;
            }
            set {
                this.filterField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class Devices {
        
        private Core[] coreField;
        
        private Air[] airField;
        
        private Blob[] blobField;
        
        private IOControl ioControlField;
        
        [System.Xml.Serialization.XmlElementAttribute("core")]
        public Core[] core {
            get {
                return this.coreField;
            }
            set {
                this.coreField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("air")]
        public Air[] air {
            get {
                return this.airField;
            }
            set {
                this.airField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("blob")]
        public Blob[] blob {
            get {
                return this.blobField;
            }
            set {
                this.blobField = value;
            }
        }
        
        public IOControl ioControl {
            get {
                return this.ioControlField;
            }
            set {
                this.ioControlField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class Platform {
        
        private SchedulingStrategy deviceManagerField;
        
        private Devices devicesField;
        
        public SchedulingStrategy deviceManager {
            get {
                return this.deviceManagerField;
            }
            set {
                this.deviceManagerField = value;
            }
        }
        
        public Devices devices {
            get {
                return this.devicesField;
            }
            set {
                this.devicesField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class AsicBuffer {
        
        private int nProgramsField;
        
        private int nSignalsField;
        
        private int nInstructionsField;
        
        private bool nInstructionsFieldSpecified;
        
        public int nPrograms {
            get {
                return this.nProgramsField;
            }
            set {
                this.nProgramsField = value;
            }
        }
        
        public int nSignals {
            get {
                return this.nSignalsField;
            }
            set {
                this.nSignalsField = value;
            }
        }
        
        public int nInstructions {
            get {
                return this.nInstructionsField;
            }
            set {
                this.nInstructionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool nInstructionsSpecified {
            get {
                return this.nInstructionsFieldSpecified;
            }
            set {
                this.nInstructionsFieldSpecified = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class Asic {
        
        private string chipselectField;
        
        private string interruptField;
        
        private string resetField;
        
        private DiodeRange diodeRangeField;
        
        private AsicBuffer bufferField;
        
        private int nSamples2logField;
        
        private bool nSamples2logFieldSpecified;
        
        private string nameField;
        
        public string chipselect {
            get {
                return this.chipselectField;
            }
            set {
                this.chipselectField = value;
            }
        }
        
        public string interrupt {
            get {
                return this.interruptField;
            }
            set {
                this.interruptField = value;
            }
        }
        
        public string reset {
            get {
                return this.resetField;
            }
            set {
                this.resetField = value;
            }
        }
        
        public DiodeRange diodeRange {
            get {
                return this.diodeRangeField;
            }
            set {
                this.diodeRangeField = value;
            }
        }
        
        public AsicBuffer buffer {
            get {
                return this.bufferField;
            }
            set {
                this.bufferField = value;
            }
        }
        
        public int nSamples2log {
            get {
                return this.nSamples2logField;
            }
            set {
                this.nSamples2logField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool nSamples2logSpecified {
            get {
                return this.nSamples2logFieldSpecified;
            }
            set {
                this.nSamples2logFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class Spi {
        
        private string peripheralField;
        
        private string somiField;
        
        private string simoField;
        
        public string peripheral {
            get {
                return this.peripheralField;
            }
            set {
                this.peripheralField = value;
            }
        }
        
        public string somi {
            get {
                return this.somiField;
            }
            set {
                this.somiField = value;
            }
        }
        
        public string simo {
            get {
                return this.simoField;
            }
            set {
                this.simoField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class Asics {
        
        private AsicType typeField;
        
        private Spi busField;
        
        private Asic[] asicField;
        
        public AsicType type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        public Spi bus {
            get {
                return this.busField;
            }
            set {
                this.busField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("asic")]
        public Asic[] asic {
            get {
                return this.asicField;
            }
            set {
                this.asicField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class HostBuffer {
        
        private int receivePayloadSizeField;
        
        private int sendPayloadSizeField;
        
        private int sendNPayloadsField;
        
        public int receivePayloadSize {
            get {
                return this.receivePayloadSizeField;
            }
            set {
                this.receivePayloadSizeField = value;
            }
        }
        
        public int sendPayloadSize {
            get {
                return this.sendPayloadSizeField;
            }
            set {
                this.sendPayloadSizeField = value;
            }
        }
        
        public int sendNPayloads {
            get {
                return this.sendNPayloadsField;
            }
            set {
                this.sendNPayloadsField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class I2c {
        
        private string peripheralField;
        
        private string dataReadyField;
        
        private string slaveAddressField;
        
        public string peripheral {
            get {
                return this.peripheralField;
            }
            set {
                this.peripheralField = value;
            }
        }
        
        public string dataReady {
            get {
                return this.dataReadyField;
            }
            set {
                this.dataReadyField = value;
            }
        }
        
        public string slaveAddress {
            get {
                return this.slaveAddressField;
            }
            set {
                this.slaveAddressField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class Usb {
        
        private bool usesCDCField;
        
        private bool usesHIDField;
        
        private bool usesDataPipeField;
        
        public bool usesCDC {
            get {
                return this.usesCDCField;
            }
            set {
                this.usesCDCField = value;
            }
        }
        
        public bool usesHID {
            get {
                return this.usesHIDField;
            }
            set {
                this.usesHIDField = value;
            }
        }
        
        public bool usesDataPipe {
            get {
                return this.usesDataPipeField;
            }
            set {
                this.usesDataPipeField = value;
            }
        }
    }
    
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.aldatro.com/platform")]
    public class Host {
        
        private object itemField;
        
        private HostBuffer bufferField;
        
        [System.Xml.Serialization.XmlElementAttribute("i2c", typeof(I2c))]
        [System.Xml.Serialization.XmlElementAttribute("usb", typeof(Usb))]
        public object Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        public HostBuffer buffer {
            get {
                return this.bufferField;
            }
            set {
                this.bufferField = value;
            }
        }
    }
}
