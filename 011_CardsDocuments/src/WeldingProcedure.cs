/*
 * Defines observable data types for welding procedure specifications and welder qualification
 * tests, a pin pairing two ids, query filters, and a standalone job billing calculator. Most
 * section types derive from SubDocument, and each property setter passes its backing field by ref
 * to the inherited Set helper. The WeldingProcedure constructor builds every section with itself
 * and the property name from nameof, so each child knows where it hangs. WelderQualification
 * builds its nested sections with parameterless constructors instead. JobWIP stands apart and
 * recomputes its billing figures from stored amounts on every read.
 */
using System;
using Calteto.Repository;
using Calteto.Documents;


namespace Cards.Documents
{
	/// <summary>
	/// Filler metal section of a WeldingProcedure, reached through its FillerMetal property; every
	/// value is kept as free text.
	/// </summary>
	public class FillerMetal: SubDocument
	{
		private string _aWSSpecification;
		private string _aWSClassification;
		private string _tradeName;
		private string _currentPolarity;
		private string _transferMode;
		private string _tungstenType;
		private string _tungstenSize;

		/// <summary>
		/// WeldingProcedure passes itself and nameof(FillerMetal) here, so prop always matches the
		/// parent property that holds this instance.
		/// </summary>
		public FillerMetal(IDocument parent, string prop) : base(parent, prop) { }

		public string AWSSpecification
		{
			get => _aWSSpecification;
			set => Set(ref _aWSSpecification, value);
		}

		public string AWSClassification
		{
			get => _aWSClassification;
			set => Set(ref _aWSClassification, value);
		}

		public string TradeName
		{ get => _tradeName;
			set => Set(ref _tradeName, value);
		}



		public string CurrentPolarity
		{
			get => _currentPolarity;
			set => Set(ref _currentPolarity, value);
		}

		public string TransferMode
		{
			get => _transferMode;
			set => Set(ref _transferMode, value);
		}

		public string TungstenType
		{
			get => _tungstenType;
			set => Set(ref _tungstenType, value);
		}

		public string TungstenSize
		{
			get => _tungstenSize;
			set => Set(ref _tungstenSize, value);
		}
	}

	/// <summary>
	/// Temperature and Time are strings, so neither units nor numeric ranges are checked here.
	/// </summary>
	public class HeatTreatment: SubDocument 
	{
		private string _temperature;
		private string _time;

		public HeatTreatment (IDocument parent, string property) : base(parent, property) { }

		public string Temperature
		{
			get => _temperature;
			set => Set(ref _temperature, value);
		}

		public string Time
		{
			get => _time;
			set => Set(ref _time, value);
		}
	}

	public class JointDetail : SubDocument
	{
		/// <summary>
		/// The setter stores the caller's array reference itself, so later changes to that array
		/// alter these bytes without any change notification.
		/// </summary>
		private byte[] _pictureBytes;

		private string _jointName;

		public JointDetail(IDocument parent,string property):base(parent,property){}

		public byte[] PictureBytes
		{
			get => _pictureBytes;
			// This setter skips Set and raises the PictureBytes change on every assignment,
			// including assigning the same array again or null.
			set 
			{ 
				_pictureBytes = value; 
				RaisePropertyChanged(nameof(PictureBytes)); 
			}
		}
		
		public string JointName
        {
			get => _jointName;
			set => Set(ref _jointName, value);
        }
    }

	public class WeldPosition: SubDocument
	{
		private string _position;
		private string _verticalPregression;

		public WeldPosition(IDocument parent, string prop) : base(parent, prop) { }

		public string Position
		{
			get => _position;
			set => Set(ref _position, value);
		}

		public string VerticalPregression
		{
			get => _verticalPregression;
			set => Set(ref _verticalPregression, value);
		}
	}

	/// <summary>
	/// All three temperatures are strings and are never compared, so nothing keeps the minimum
	/// interpass value below the maximum.
	/// </summary>
	public class PreHeat: SubDocument
	{
		private string _preheatTempMin;
		private string _interpassTempMin;
		private string _iNterpassTempMax;

		public PreHeat(IDocument parent, string prop): base(parent, prop) { }

		public string PreheatTempMin
		{
			get => _preheatTempMin;
			set => Set(ref _preheatTempMin, value);
		}

		public string InterpassTempMin
        {
			get => _interpassTempMin;
			set => Set(ref _interpassTempMin, value);
        }

		public string INterpassTempMax
		{
			get => _iNterpassTempMax;
			set => Set(ref _iNterpassTempMax, value);
		}

	}

	public class Shielding : SubDocument
	{
		/// <summary>
		/// NA is an independent flag; setting it does not clear Gas, Flow, CupSize or the flux
		/// fields.
		/// </summary>
		private bool _nA;
		private string _gas;
		private string _flow;
		private string _cupSize;
		private string _flux;
		private string _fluxTradeName;

		public Shielding(IDocument parent, string prop) : base(parent, prop) { }

		public bool NA
		{
			get => _nA;
			set => Set(ref _nA, value);
		}


		public string Gas
		{
			get => _gas;
			set => Set(ref _gas, value);
		}


		public string Flow
		{
			get => _flow;
			set => Set(ref _flow, value);
		}


		public string CupSize
		{
			get => _cupSize;
			set => Set(ref _cupSize, value);
		}

		public string Flux
		{
			get => _flux;
			set => Set(ref _flux, value);
		}

		public string FluxTradeName
		{
			get => _fluxTradeName;
			set => Set(ref _fluxTradeName, value);
		}
	}
	/// <summary>
	/// A top-level TDocument rather than a SubDocument, holding one welder's test record with
	/// nested metal, variable and result sections.
	/// </summary>
	public class WelderQualification : TDocument
	{
		private string _name;
		/// <summary>
		/// Seeded with the local date at construction with the time part dropped, whereas
		/// _dateSigned stays default(DateTime) until assigned.
		/// </summary>
		private DateTime _testdate = DateTime.Now.Date;

		private string _welderId;
		private string _welderStamp;
		private string _company;
		private string _division;

		private string _recordNo;
		private string _recordNoRev;
		private string _standardTestNo;
		private string _standardTestNoRev;
		private string _WPSNo;
		private string _WPSNoRev;
		private string _qualifiedTo;
		private BaseMetal _baseMetal;
		private BaseMetal _weldedTo;
		private Variable _actualValues;
		private Variable _rangeQualified;
		private TestResult _result1;
		private TestResult _result2;
		private TestResult _result3;

		private string _laboratory;
		private string _fileNo;
		private string _testNo;
		private string _codeYear;
		private string _contractor;
		private DateTime _dateSigned;


		/// <summary>
		/// The four sections are built with parameterless constructors, so unlike
		/// WeldingProcedure's sections they get no parent or property name here.
		/// </summary>
		public WelderQualification() 
		{ 
			// Result1 to Result3 are not created, so they stay null on a new instance and readers
			// must check them before use.
			_baseMetal = new();
			_weldedTo = new();
			_actualValues = new();
			_rangeQualified = new();
			// A new instance gets the placeholder name "new record" until the user sets one.
			_name = "new record";
		}

		public string Name
		{
			get => _name;
			set => Set(ref _name, value);
		}

		public string WelderId
		{
			get => _welderId;
			set => Set(ref _welderId, value);
		}

		public string WelderStampNo
		{
			get => _welderStamp;
			set => Set(ref _welderStamp, value);
		}

		public string Company
		{
			get => _company;
			set => Set(ref _company, value);
		}

		public string Division
		{
			get => _division;
			set => Set(ref _division, value);
		}

		public DateTime TestDate
        {
			get => _testdate;
			set => Set(ref _testdate, value);
        }

		public string RecordNo
        {
			get => _recordNo;
			set => Set(ref _recordNo, value);
        }

		public string RecordNoRev
		{
			get => _recordNoRev;
			set => Set(ref _recordNoRev, value);
		}

		public string StandardTestNo
        {
			get => _standardTestNo;
			set => Set(ref _standardTestNo, value);
        }

		public string StandardTestNoRev
		{
			get => _standardTestNoRev;
			set => Set(ref _standardTestNoRev, value);
		}

		public string WPSNo
        {
			get => _WPSNo;
			set => Set(ref _WPSNo, value);
        }

		public string WPSNoRev
		{
			get => _WPSNoRev;
			set => Set(ref _WPSNoRev, value);
		}

		public string QualifiedTo
        {
			get => _qualifiedTo;
			set => Set(ref _qualifiedTo, value);
        }

		/// <summary>
		/// BaseMetal and WeldedTo share the BaseMetal section type, one for each side of the test
		/// joint.
		/// </summary>
		public BaseMetal BaseMetal
        {
			get => _baseMetal;
			set => Set(ref _baseMetal, value);
        }

		public BaseMetal WeldedTo
		{
			get => _weldedTo;
			set => Set(ref _weldedTo, value);
		}

		/// <summary>
		/// ActualValues and RangeQualified share the Variable type, so the same fields record what
		/// was tested and the range it qualifies.
		/// </summary>
		public Variable ActualValues
		{
			get => _actualValues;
			set => Set(ref _actualValues, value);
		}

		public Variable RangeQualified
		{
			get => _rangeQualified;
			set => Set(ref _rangeQualified, value);
		}

		/// <summary>
		/// Null until assigned, since the constructor creates no TestResult.
		/// </summary>
		public TestResult Result1
		{
			get => _result1;
			set => Set(ref _result1, value);
		}

		public TestResult Result2
		{
			get => _result2;
			set => Set(ref _result2, value);
		}

		public TestResult Result3
		{
			get => _result3;
			set => Set(ref _result3, value);
		}

		public string Laboratory
        {
			get => _laboratory;
			set => Set(ref _laboratory, value);
        }

		public string TestNo
        {
			get => _testNo;
			set => Set(ref _testNo, value);
        }

		public string FileNo
        {
			get => _fileNo;
			set => Set(ref _fileNo, value);
        }

		public string CodeYear
        {
			get => _codeYear;
			set => Set(ref _codeYear, value);
        }

		public string Contractor
        {
			get => _contractor;
			set => Set(ref _contractor, value);
        }

		public DateTime DateSigned
        {
			get => _dateSigned;
			set => Set(ref _dateSigned, value);
        }
	}

	/// <summary>
	/// Declares no constructor, so the implicit parameterless one is what WelderQualification's
	/// new() calls.
	/// </summary>
	public class BaseMetal : SubDocument
	{
		private string _specification;
		private string _grade;
		private string _groupNo;
		private string _size;
		private string _schedule;
		private string _thickness;
		private string _diameter;

		public string Specification
		{
			get => _specification;
			set => Set(ref _specification, value);
		}

		public string Grade
        {
			get => _grade;
			set => Set(ref _grade, value);
        }

		public string GroupNo
		{
			get => _groupNo;
			set => Set(ref _groupNo, value);
		}

		public string Size
        {
			get => _size;
			set => Set(ref _size, value);
        }

		public string Schedule
		{
			get => _schedule;
			set => Set(ref _schedule, value);
		}

		public string Thickness
        {
			get => _thickness;
			set => Set(ref _thickness, value);
        }

		public string Diameter
        {
			get => _diameter;
			set => Set(ref _diameter, value);
        }
	}

	/// <summary>
	/// Groove and fillet size values plus three process slots; every size is text, so no range or
	/// unit is enforced.
	/// </summary>
	public class Variable : SubDocument
	{
		private string _jointType;
		private string _baseMetal;
		private string _plateThickness;
		private string _pipeThickness;
		private string _pipeDiameter;

		private string _plateThicknessFillet;
		private string _pipeThicknessFillet;
		private string _pipeDiameterFillet;

		private WeldingDetails _weldingProcess1;
		private WeldingDetails _weldingProcess2;
		private WeldingDetails _weldingProcess3;

		/// <summary>
		/// Creates all three process slots up front so WeldingProcess1 to WeldingProcess3 are
		/// non-null on a new instance.
		/// </summary>
		public Variable()
        {
			_weldingProcess1 = new();
			_weldingProcess2 = new();
			_weldingProcess3 = new();
        }

		public string JointType
        {
			get => _jointType;
			set => Set(ref _jointType, value);
        }

		public string BaseMetal
        {
			get => _baseMetal;
			set => Set(ref _baseMetal, value);
        }

		/// <summary>
		/// The three Groove properties use the unsuffixed fields _plateThickness, _pipeThickness
		/// and _pipeDiameter, while the Fillet ones use suffixed fields.
		/// </summary>
		public string PlateThicknessGroove
		{
			get => _plateThickness;
			set => Set(ref _plateThickness, value);
		}

		public string PipeThicknessGroove
		{
			get => _pipeThickness;
			set => Set(ref _pipeThickness, value);
		}

		public string PipeDiameterGroove
		{
			get => _pipeDiameter;
			set => Set(ref _pipeDiameter, value);
		}
		public string PlateThicknessFillet
		{
			get => _plateThicknessFillet;
			set => Set(ref _plateThicknessFillet, value);
		}

		public string PipeThicknessFillet
		{
			get => _pipeThicknessFillet;
			set => Set(ref _pipeThicknessFillet, value);
		}

		public string PipeDiameterFillet
		{
			get => _pipeDiameterFillet;
			set => Set(ref _pipeDiameterFillet, value);
		}

		public WeldingDetails WeldingProcess1
		{
			get => _weldingProcess1;
			set => Set(ref _weldingProcess1, value);
		}

		public WeldingDetails WeldingProcess2
		{
			get => _weldingProcess2;
			set => Set(ref _weldingProcess2, value);
		}

		public WeldingDetails WeldingProcess3
		{
			get => _weldingProcess3;
			set => Set(ref _weldingProcess3, value);
		}
	}

	/// <summary>
	/// One welding process slot within a Variable; each value is a string and the type declares no
	/// constructor.
	/// </summary>
	public class WeldingDetails : SubDocument
	{
		private string _weldingType;
		private string _weldingProcess;
		private string _backing;
		private string _spec;
		private string _class;
		private string _fnumber;
		private string _position;

		private string _grooveover24;
		private string _grooveless24;
		private string _filletover24;
		private string _filletless24;

		private string _progression;
		private string _gmawTranferMode;
		private string _singleElectrode;
		private string _fluxtype;

		public string WeldingProcess
		{
			get => _weldingProcess;
			set => Set(ref _weldingProcess, value);
		}

		public string WeldingType
        {
			get => _weldingType;
			set => Set(ref _weldingType, value);
        }

		public string Backing
        {
			get => _backing;
			set => Set(ref _backing, value);
        }

		/// <summary>
		/// FillerMetalSpec is stored in _spec and AWSClassification in _class, so the field names
		/// do not follow the property names.
		/// </summary>
		public string FillerMetalSpec
        {
			get => _spec;
			set => Set(ref _spec, value);
        }

		public string AWSClassification
        {
			get => _class;
			set => Set(ref _class, value);
        }

		public string FNumber
        {
			get => _fnumber;
			set => Set(ref _fnumber, value);
        }

		public string Position
        {
			get => _position;
			set => Set(ref _position, value);
        }

		/// <summary>
		/// The Over24 properties use the over24 fields and the Smaller24 properties use the less24
		/// fields, for both groove and fillet.
		/// </summary>
		public string GroovePlateOver24in
        {
			get => _grooveover24;
			set => Set(ref _grooveover24, value);
        }

		public string GroovePipeSmaller24in
        {
			get => _grooveless24;
			set => Set(ref _grooveless24, value);
        }

		public string FilletPlateOver24in
        {
			get => _filletover24;
			set => Set(ref _filletover24, value);
        }

		public string FilletPipeSmaller24in
        {
			get => _filletless24;
			set => Set(ref _filletless24, value);
        }

		public string Progression
        {
			get => _progression;
			set => Set(ref _progression, value);
        }

		public string GMAWTransferMode
        {
			get => _gmawTranferMode;
			set => Set(ref _gmawTranferMode, value);
        }

		public string SingleOrMultipleElectrodes
        {
			get => _singleElectrode;
			set => Set(ref _singleElectrode, value);
        }

		public string GasFluxType
        {
			get => _fluxtype;
			set => Set(ref _fluxtype, value);
        }
    }

	/// <summary>
	/// One test row of a WelderQualification, held in Result1, Result2 or Result3; all four values
	/// are free text.
	/// </summary>
	public class TestResult: SubDocument
	{
		private string _typeoftest;
		private string _acceptanceCriteria;
		private string _results;
		private string _remarks;

		public string TypeOfTest
        {
			get => _typeoftest;
			set => Set(ref _typeoftest, value);
        }

		public string AcceptanceCriteria
        {
			get => _acceptanceCriteria;
			set => Set(ref _acceptanceCriteria, value);
        }

		public string Results
        {
			get => _results;
			set => Set(ref _results, value);
        }

		public string Remarks
        {
			get => _remarks;
			set => Set(ref _remarks, value);
        }
    }

	/// <summary>
	/// One row of the Parameters collection on WeldingProcedure; these are auto-properties, so
	/// assignments here do not go through Set as the other sections do.
	/// </summary>
	public class WeldingParameters : SubDocument
	{
		public string Pass { get; set; }
		
		public string Process { get; set; }
		
		public string AWSClassification { get; set; }
		
		public string ElectrodeSize { get; set; }
		
		public string Polarity { get; set; }
		
		public string Amps { get; set; }
		
		public string WireSpeed { get; set; }
		
		public string Volts { get; set; }
		
		public string TravelSpeed { get; set; }

		public string MeltingRate { get; set; }

		public string WeldTime { get; set; }
	}
	
	[SyncGroup("WeldingProcedures", true)]
	public partial class WeldingProcedure : TDocument
	{
		/// <summary>
		/// Created in the constructor, so Parameters is non-null on a new procedure until a caller
		/// replaces it.
		/// </summary>
		private ObservableDocumentCollection<WeldingParameters> _weldingParameters;
		/// <summary>
		/// Each section gets this document and its own property name through nameof, so renaming a
		/// property also changes the string the child receives.
		/// </summary>
		public WeldingProcedure() 
		{ 
			_weldingParameters = new(this, nameof(Parameters));
			Joint = new(this,nameof(Joint));
			Detail = new(this, nameof(Detail));
			BaseMetal = new(this, nameof(BaseMetal));
			FillerMetal = new(this, nameof(FillerMetal));
			Shielding = new(this, nameof(Shielding));
			PreHeat = new(this, nameof(PreHeat));
			Position = new(this, nameof(Position));
			Technique = new(this, nameof(Technique));
			HeatTreatment = new(this, nameof(HeatTreatment));
        }

		/// <summary>
		/// Replacement goes through SetCollection rather than Set, the only collection-typed
		/// property in this file.
		/// </summary>
		public ObservableDocumentCollection<WeldingParameters> Parameters
		{
			get => _weldingParameters;
			set => SetCollection(ref _weldingParameters, value);
		}

		public string CompanyName
		{ 
			get => _companyName; 
			set => Set(ref _companyName, value); 
		}


		public address CompanyAddress
		{
			get => _companyAddress;
			set => Set(ref _companyAddress, value);
		}

		public string PQRNumber
		{ 
			get => _pQRNumber; 
			set => Set(ref _pQRNumber, value);
		}

		public bool Prequalified { 
			get => _prequalified; 
			set => Set(ref _prequalified, value); 
		}

		public string Code
		{ 
			get => _code; 
			set => Set(ref _code, value); 
		}

		public string WPSNo
		{ 
			get => _wPSNo; 
			set => Set(ref _wPSNo, value); 
		}

		public DateTime Date
		{ 
			get => _date; 
			set => Set(ref _date, value);
		}

		public string PreparedBy
		{
			get => _preparedBy;
			set => Set(ref _preparedBy, value);
		}

		public string WeldingProcess
		{
			get => _weldingProcess;
			set => Set(ref _weldingProcess, value);
		}

		public string WeldingMethod
		{
			get => _weldingMethod;
			set => Set(ref _weldingMethod, value);
		}


		/// <summary>
		/// The sections have private setters and are assigned only in the constructor, so callers
		/// edit fields inside them rather than swapping whole sections.
		/// </summary>
		public WeldJoint Joint { get; private set; }
		public JointDetail Detail { get; private set; }  
		/// <summary>
		/// Typed BaseMetals, a different type from the BaseMetal class in this file, which
		/// WelderQualification uses instead.
		/// </summary>
		public BaseMetals BaseMetal { get; private set; }
		public FillerMetal FillerMetal{ get; private set; }
		public Shielding Shielding { get; private set; }
		public PreHeat PreHeat { get; private set; }
		public WeldPosition Position { get; private set; }
		public WeldTechnique Technique { get; private set; }
		public HeatTreatment HeatTreatment { get; private set; }

		/// <summary>
		/// Backing fields declared after the properties; their order has no effect on behaviour.
		/// </summary>
		private string _wPSNo;
		private DateTime _date;
		private string _preparedBy;
		private string _weldingProcess;
		private string _weldingMethod;
		private string _code;
		private bool _prequalified;
		private string _companyName;
		private address _companyAddress;
		private string _pQRNumber;
	}

	/// <summary>
	/// Joint geometry section of a WeldingProcedure; every field, DoubleWelded and BackGouging
	/// included, is a string, so no fixed set of values is enforced.
	/// </summary>
	public class WeldJoint : SubDocument 
	{
		private string _weldType;
		private string _filletType;
		private string _doubleWelded;
		private string _backing;
		private string _backingMaterial;
		private string _rootOpening;
		private string _rootFace;
		private string _grooveAngle;
		private string _radius;
		private string _backGouging;
		private string _backGougingMethod;

		public WeldJoint(IDocument parent, string prop): base(parent, prop) 
		{ }

		public string WeldType
		{
			get => _weldType;
			set => Set(ref _weldType, value);
		}

		public string FilletType
        {
			get => _filletType;
			set => Set(ref _filletType, value);
        }

		public string DoubleWelded
        {
			get => _doubleWelded;
			set => Set(ref _doubleWelded, value);
        }

		public string Backing
        {
			get => _backing;
			set => Set(ref _backing, value);
        }

		public string BackingMaterial
        {
			get => _backingMaterial;
			set => Set(ref _backingMaterial, value);
        }

		public string RootOpening
        {
			get => _rootOpening;
			set => Set(ref _rootOpening, value);
        }

		public string RootFace
        {
			get => _rootFace;
			set => Set(ref _rootFace, value);
        }

		public string GrooveAngle
		{
			get => _grooveAngle;
			set => Set(ref _grooveAngle, value);
		}

		public string Radius
        {
			get => _radius;
			set => Set(ref _radius, value);
        }

		public string BackGouging
        {
			get => _backGouging;
			set => Set(ref _backGouging, value);
        }

		public string BackGougingMethod
        {
			get => _backGougingMethod;
			set => Set(ref _backGougingMethod, value);
        }
	}
	
	/// <summary>
	/// Filter values on top of QueryParameters; the nullable bools stay null when unset, which is
	/// distinct from false.
	/// </summary>
	public class WeldQueryParameters : QueryParameters
	{
		public bool? Prequalified { get; set; }
		
		public bool? Pinned { get; set; }
		
		public string Process { get; set; }
		
		public string WeldType { get; set; }
		public string Electrode { get; set; }
	}

	/// <summary>
	/// Technique section of a WeldingProcedure; NumberOfElectrodes and the spacing values are
	/// strings, so nothing here checks they are numeric.
	/// </summary>
	public class WeldTechnique : SubDocument 
	{
		private string _beadType;
		private string _multiOrSinglePass;
		private string _numberOfElectrodes;
		private string _electrodeSpacingLogitudinal;
		private string _electrodeSpacingLateral;
		private string _electrodeSpacingAngle;
		private string _contactDistance;
		private string _peening;
		private string _cleaning;

		public WeldTechnique(IDocument parent, string prop): base(parent, prop) 
		{ }

		public string BeadType
		{
			get => _beadType;
			set => Set(ref _beadType, value);
		}

		public string MultiOrSinglePass
        {
			get => _multiOrSinglePass;
			set => Set(ref _multiOrSinglePass, value);
        }

		public string NumberOfElectrodes
        {
			get => _numberOfElectrodes;
			set => Set(ref _numberOfElectrodes, value);
        }
		
		public string ElectrodeSpacingLogitudinal
        {
			get => _electrodeSpacingLogitudinal;
			set => Set(ref _electrodeSpacingLogitudinal, value);
        }

		public string ElectrodeSpacingLateral
        {
			get => _electrodeSpacingLateral;
			set => Set(ref _electrodeSpacingLateral, value);
        }

		public string ElectrodeSpacingAngle
        {
			get => _electrodeSpacingAngle;
			set => Set(ref _electrodeSpacingAngle, value);
        }

		public string ContactDistance
        {
			get => _contactDistance;
			set => Set(ref _contactDistance, value);
        }

		public string Peening
        {
			get => _peening;
			set => Set(ref _peening, value);
        }

		public string Cleaning
        {
			get => _cleaning;
			set => Set(ref _cleaning, value);
        }
    }

	/// <summary>
	/// A top-level document pairing a user id with a procedure id; nothing here checks that either
	/// id refers to an existing document.
	/// </summary>
	public class wpsPin: TDocument
	{
		private string _userId;
		private string _wpsId;

		public string userId
		{
			get => _userId;
			set => Set(ref _userId, value);
		}

		public string wpsId
        {
			get => _wpsId;
			set => Set(ref _wpsId, value);
        }

	}
	
	/// <summary>
	/// A plain class, not a document: it raises no change notifications, and its computed members
	/// are re-evaluated from the stored values on every read.
	/// </summary>
	public class JobWIP
	{
		public string JobNo { get; set; }
		public decimal ContractPrice { get; set; }
		public decimal AmountBilled { get; set; }
		/// <summary>
		/// Goes negative when billing exceeds the price, e.g. price 100000 and billed 120000 give
		/// -20000.
		/// </summary>
		public decimal AmountUnbilled => ContractPrice - AmountBilled;
		public decimal ShopHours { get; set; }
		public decimal ShopHoursBeforeDate { get; set; }
		public decimal FieldHours { get; set; }
		public decimal FieldHoursBeforeDate { get; set; }
		public bool HasLaborAfterDate { get; set; }
		public bool HasLaborBeforeDate { get; set; }
		public decimal PercentComplete { get; set; }
		/// <summary>
		/// Billed share of the price as a fraction, e.g. 40000 of 100000 gives 0.4; a price of zero
		/// or below returns 0 instead of dividing, since decimal division by zero throws.
		/// </summary>
		public decimal PercentBilled => ContractPrice > 0.0m
		    ? (AmountBilled / ContractPrice)
		    : 0.0m;
		/// <summary>
		/// PercentComplete must be a fraction on the same scale as PercentBilled; with complete
		/// 0.5, billed 0.4 and price 100000, WIP is 0.1 times 100000, which is 10000.
		/// </summary>
		public decimal WIP => (PercentComplete - PercentBilled) * ContractPrice;
		
		/// <summary>
		/// &amp;&amp; binds tighter than ||, so there are three alternative cases: billing with no
		/// earlier labour, nothing left to bill while labour continues after the date, or billed
		/// share above completion; with 0.4 billed and 0.5 complete plus earlier labour, all three
		/// are false.
		/// </summary>
		public bool Overbilled => !HasLaborBeforeDate && AmountBilled > 0.0m
		                          || AmountUnbilled <= 0.0m && HasLaborAfterDate
		                          || PercentBilled > PercentComplete;
		
		/// <summary>
		/// Both flags can be true at once, e.g. no earlier labour with some billing sets
		/// Overbilled, while an unbilled balance with no later labour also sets Underbilled.
		/// </summary>
		public bool Underbilled => AmountUnbilled > 0.0m && !HasLaborAfterDate ||
		                           PercentBilled < PercentComplete;
	}
}
